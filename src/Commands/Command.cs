/*
 * Turns a command into the device text "C:{CmdId}:{text}", where text is the CommandText attribute
 * on the matching CommandType member, and packs it with device model details into a CommandItem.
 * Attribute texts are read by reflection and kept in a static cache shared by every instance.
 */
using VelraTro.Common.DEncrypt;
using VelraTro.Security.Model;
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace VelraTro.Security.Hardware.ZKT.Commands
{
    public class Command : IHardwareEntity
    {
        public long CmdId { get; set; }
        public CommandType Type { get; set; }

        public virtual CommandItem ToCommandItem(DeviceModel model, DeviceSupportDataType dataType, long pin, string table, string description, string filePath = null, string md5 = null)
        {
            // Md5 is the supplied hash only when both filePath and md5 have values; otherwise it
            // is MD5.Encrypt of ToString() minus its "C:{CmdId}:" prefix, so CmdId 7 rendering
            // "C:7:ABC x" hashes "ABC x". Because ToString is virtual, a subclass's appended text
            // is part of the hash.
            return new CommandItem
            {
                Id = CmdId,
                Pin = pin,
                ProducerCode = model.ProducerCode,
                Model = model.Id,
                DeviceType = model.DeviceType,
                DataType = dataType,
                Version = model.Version,
                Command = ToString(),
                FilePath = filePath,
                Md5 = filePath.HasVal() && md5.HasVal() ? md5 : MD5.Encrypt(ToString().Remove(0, string.Format("C:{0}:", CmdId).Length)),
                Type = Type.ToString(),
                Table = table,
                Description = description,
            };
        }

        public override string ToString()
        {
            return $"C:{CmdId}:{GetCommandText()}";
        }

        private string GetCommandText()
        {
            // On a cache miss every attributed enum field is parsed and cached at once; a Type
            // without the attribute gets null text, is never cached, and rescans on each call.
            if (!CommandTypeTexts.TryGetValue(Type, out string text))
            {
                var cmdType = typeof(CommandType);
                var textValue = string.Empty;

                foreach (var field in cmdType.GetFields())
                {
                    if (field.GetCustomAttribute<CommandTextAttribute>(true) is CommandTextAttribute attr)
                    {
                        var cmd = (CommandType)Enum.Parse(cmdType, field.Name);
                        textValue = attr.Text?.Trim();

                        if (cmd == Type)
                        {
                            text = textValue;
                        }

                        CommandTypeTexts.GetOrAdd(cmd, (x) => textValue);
                    }
                }
            }

            return text;
        }

        #region Command Text

        private static readonly LazyConcurrentDictionary<CommandType, string> CommandTypeTexts = new LazyConcurrentDictionary<CommandType, string>();

        #endregion Command Text
    }
}
