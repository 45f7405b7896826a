/*
 * Serves the 3.2.0 protocol of a parking device through two groups of methods. One group turns
 * list changes and remote control into CommandItem objects; the other answers device calls for
 * settings, pending commands, command results, plates and events. Every command builder follows
 * the same steps. It checks that DeviceModel, inherited from ParkServiceBase, lists the needed
 * data type, and gives up with a null result if not. Otherwise it wraps the payload in a Command
 * with a fresh snowflake id and converts it with ToCommandItem. Commands are only built and
 * returned here. GetRequest hands the device whatever command strings IParkHandle holds for its
 * serial number, and DeviceCmdAsync records the device's replies.
 */
using VelraTro.Security.Hardware.ZKT.Commands;
using VelraTro.Security.Hardware.ZKT.Models;
using VelraTro.Security.Model;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VelraTro.Security.Hardware.ZKT
{
    /// <summary>
    /// Tags the class with version 3.2.0, the same version GetSettingAsync puts in PushVersion.
    /// </summary>
    [HardwareVersion("3.2.0")]
    public class ZKT320ParkService : ParkServiceBase
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Same handle passed to the base class; used here for command polling, command results and
        /// writes.
        /// </summary>
        private readonly IParkHandle _handle;

        public ZKT320ParkService(ILoggerFactory loggerFactory, IParkHandle handle)
            : base(handle, loggerFactory)
        {
            _handle = handle;
            _logger = loggerFactory.CreateLogger<ZKT320ParkService>();
        }

        public override Task<CommandItem> RemoteControlAsync<TData>(DeviceAuth auth, RemoteControlCommandType type, TData data, CancellationToken cancellationToken = default)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.RemoteControl;

            // A device model that does not list RemoteControl gets no command: a completed task
            // holding null.
            if (!DeviceModel.SupportDataType.Contains(dataType))
            {
                return Task.FromResult<CommandItem>(null);
            }

            // Scene label stored in the command item; the list methods use BlackList, WhiteList or
            // FixedList instead.
            string scene = "DEVICE";
            // Each call draws a new CmdId from SnowflakeHelper, so two identical requests yield
            // two separate commands.
            Command<RemoteControlCommand<TData>> model = new Command<RemoteControlCommand<TData>>
            {
                CmdId = VelraTro.Model.SnowflakeHelper.GetId(),
                Type = CommandType.Control,
                DataRecord = new RemoteControlCommand<TData>
                {
                    Auth = auth,
                    CommandType = type,
                    Data = data,
                },
            };

            // The conversion runs synchronously; the result is wrapped in a completed task and the
            // cancellation token is not consulted.
            CommandItem command = model.ToCommandItem(DeviceModel, dataType, 0, scene, "下发远程控制命令", string.Empty, string.Empty);

            return Task.FromResult(command);
        }

        /// <summary>
        /// Blacklist add or update: same steps as RemoteControlAsync, with CommandType.Update and
        /// the cars carried unchanged in the command's Data.
        /// </summary>
        public override Task<CommandItem> UpdateBlackListAsync(IEnumerable<CarListItem> items, CancellationToken cancellationToken = default)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.BlackList;

            if (!DeviceModel.SupportDataType.Contains(dataType))
            {
                return Task.FromResult<CommandItem>(null);
            }

            string scene = "BlackList";
            Command<UpdateCarBlackListCommand> model = new Command<UpdateCarBlackListCommand>
            {
                CmdId = VelraTro.Model.SnowflakeHelper.GetId(),
                Type = CommandType.Update,
                DataRecord = new UpdateCarBlackListCommand
                {
                    Data = items
                },
            };

            CommandItem command = model.ToCommandItem(DeviceModel, dataType, 0, scene, "下发新增或更新车辆黑名单", string.Empty, string.Empty);

            return Task.FromResult(command);
        }

        /// <summary>
        /// Whitelist counterpart of UpdateBlackListAsync; only the data type, scene, command class
        /// and description differ.
        /// </summary>
        public override Task<CommandItem> UpdateWhiteListAsync(IEnumerable<CarListItem> items, CancellationToken cancellationToken = default)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.WhiteList;

            if (!DeviceModel.SupportDataType.Contains(dataType))
            {
                return Task.FromResult<CommandItem>(null);
            }

            string scene = "WhiteList";
            Command<UpdateCarWhiteListCommand> model = new Command<UpdateCarWhiteListCommand>
            {
                CmdId = VelraTro.Model.SnowflakeHelper.GetId(),
                Type = CommandType.Update,
                DataRecord = new UpdateCarWhiteListCommand
                {
                    Data = items
                },
            };

            CommandItem command = model.ToCommandItem(DeviceModel, dataType, 0, scene, "下发新增或更新车辆白名单", string.Empty, string.Empty);

            return Task.FromResult(command);
        }

        /// <summary>
        /// Fixed-car list counterpart; a device model without FixedList support gets null.
        /// </summary>
        public override Task<CommandItem> UpdateFixedListAsync(IEnumerable<CarListItem> items, CancellationToken cancellationToken = default)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.FixedList;

            if (!DeviceModel.SupportDataType.Contains(dataType))
            {
                return Task.FromResult<CommandItem>(null);
            }

            string scene = "FixedList";
            Command<UpdateCarFixedListCommand> model = new Command<UpdateCarFixedListCommand>
            {
                CmdId = VelraTro.Model.SnowflakeHelper.GetId(),
                Type = CommandType.Update,
                DataRecord = new UpdateCarFixedListCommand
                {
                    Data = items
                },
            };

            CommandItem command = model.ToCommandItem(DeviceModel, dataType, 0, scene, "下发新增或更新固定车名单", string.Empty, string.Empty);

            return Task.FromResult(command);
        }

        /// <summary>
        /// Deletion is also sent as CommandType.Update and checked against the same BlackList data
        /// type as the update. Only the command class, which carries CarDeleteItem entries, and the
        /// description tell the two apart.
        /// </summary>
        public override Task<CommandItem> DeleteBlackListAsync(IEnumerable<CarDeleteItem> items, CancellationToken cancellationToken = default)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.BlackList;

            if (!DeviceModel.SupportDataType.Contains(dataType))
            {
                return Task.FromResult<CommandItem>(null);
            }

            string scene = "BlackList";
            Command<DeleteCarBlackListCommand> model = new Command<DeleteCarBlackListCommand>
            {
                CmdId = VelraTro.Model.SnowflakeHelper.GetId(),
                Type = CommandType.Update,
                DataRecord = new DeleteCarBlackListCommand
                {
                    Data = items
                },
            };

            CommandItem command = model.ToCommandItem(DeviceModel, dataType, 0, scene, "下发删除车辆黑名单", string.Empty, string.Empty);

            return Task.FromResult(command);
        }

        /// <summary>
        /// Whitelist deletion, same shape as DeleteBlackListAsync.
        /// </summary>
        public override Task<CommandItem> DeleteWhiteListAsync(IEnumerable<CarDeleteItem> items, CancellationToken cancellationToken = default)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.WhiteList;

            if (!DeviceModel.SupportDataType.Contains(dataType))
            {
                return Task.FromResult<CommandItem>(null);
            }

            string scene = "WhiteList";
            Command<DeleteCarWhiteListCommand> model = new Command<DeleteCarWhiteListCommand>
            {
                CmdId = VelraTro.Model.SnowflakeHelper.GetId(),
                Type = CommandType.Update,
                DataRecord = new DeleteCarWhiteListCommand
                {
                    Data = items
                },
            };

            CommandItem command = model.ToCommandItem(DeviceModel, dataType, 0, scene, "下发删除车辆白名单", string.Empty, string.Empty);

            return Task.FromResult(command);
        }

        /// <summary>
        /// Fixed-list deletion, same shape as DeleteBlackListAsync.
        /// </summary>
        public override Task<CommandItem> DeleteFixedListAsync(IEnumerable<CarDeleteItem> items, CancellationToken cancellationToken = default)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.FixedList;

            if (!DeviceModel.SupportDataType.Contains(dataType))
            {
                return Task.FromResult<CommandItem>(null);
            }

            string scene = "FixedList";
            Command<DeleteCarFixedListCommand> model = new Command<DeleteCarFixedListCommand>
            {
                CmdId = VelraTro.Model.SnowflakeHelper.GetId(),
                Type = CommandType.Update,
                DataRecord = new DeleteCarFixedListCommand
                {
                    Data = items
                },
            };

            CommandItem command = model.ToCommandItem(DeviceModel, dataType, 0, scene, "下发删除固定车名单", string.Empty, string.Empty);

            return Task.FromResult(command);
        }

        /// <summary>
        /// Builds the device setting from sn alone with IsDownloadConfig false; the other arguments
        /// do not reach the result.
        /// </summary>
        public Task<string> InitSettingAsync(string sn, string options, string pushver, string language, string pushCommKey, CancellationToken cancellationToken = default)
        {
            return GetSettingAsync(sn, false, cancellationToken);
        }

        /// <summary>
        /// Same setting as InitSettingAsync but with IsDownloadConfig true.
        /// </summary>
        public Task<string> DownloadConfig(string sn, CancellationToken cancellationToken = default)
        {
            return GetSettingAsync(sn, true, cancellationToken);
        }

        /// <summary>
        /// Returns the pending command strings for sn joined with newline characters, so two
        /// commands A and B give A, a newline, then B. When the handle returns nothing that passes
        /// HasVal, an empty string is returned.
        /// </summary>
        public async Task<string> GetRequest(string sn, string info, CancellationToken cancellationToken = default)
        {
            IEnumerable<string> commands = await _handle.GetCommandItemListAsync(sn, cancellationToken);

            string result = string.Empty;

            if (commands.HasVal())
            {
                result = string.Join('\n', commands);
            }

            return result;
        }

        /// <summary>
        /// Reports each device reply to the handle one at a time, in list order, and counts the
        /// ones the handle accepts. Three replies of which two are accepted give 2, and a null or
        /// empty list gives 0.
        /// </summary>
        public async Task<int> DeviceCmdAsync(string sn, List<DeviceCmd> request, CancellationToken cancellationToken = default)
        {
            int result = 0;

            if (request.HasVal())
            {
                foreach (DeviceCmd r in request)
                {
                    // The device's Return value becomes ReturnCode, keyed by sn and the command
                    // Id.
                    if (await _handle.CheckCommandResultAsync(new CommandResult
                    {
                        Sn = sn,
                        Id = r.Id,
                        ReturnCode = r.Return,
                    }, cancellationToken))
                    {
                        ++result;
                    }
                }
            }

            return result;
        }

        public async Task<int> WritePlateAsync(string sn, PlatePackageRequest request, CancellationToken cancellationToken = default)
        {
            // When several plates are recognised, the one with the most letters is taken; on a
            // tie, the first of those is kept. If Plates is null or empty, plate is null and the
            // vehicle is written with no license and colour 9.
            Plate plate = request.Plates?.OrderByDescending(item => item.LetterCount)?.FirstOrDefault();

            // Device colour codes are mapped onto the 1..5 and 9 scale that PlateSubscriber also
            // stores. 0 gives 4, 20 gives 5, 30 gives 1, 50 gives 2 and 255 gives 3, while any
            // other code gives 9.
            int color = 9;
            switch (plate?.PlateColor)
            {
                case 0:
                    color = 4;
                    break;
                case 20:
                    color = 5;
                    break;
                case 30:
                    color = 1;
                    break;
                case 50:
                    color = 2;
                    break;
                case 255:
                    color = 3;
                    break;
                default:
                    color = 9;
                    break;
            }

            // LiftTime is taken from request.Time with no fallback to the current time, unlike
            // PlateSubscriber, and the plates photo goes into VehicleHead. The method returns 1
            // for a stored vehicle and 0 otherwise, matching the count style of DeviceCmdAsync.
            if (await _handle.WriteAsync(new VehicleItem
            {
                Sn = sn,
                License = plate?.License,
                Color = color,
                LiftType = 1,
                LiftTime = request.Time,
                VehicleHead = request.PlatesPhoto
            }, cancellationToken)) return 1;
            else return 0;
        }

        /// <summary>
        /// Passes the event through to the handle and turns its boolean into 1 or 0.
        /// </summary>
        public async Task<int> WriteEventAsync(string sn, CarEvent carEvent, CancellationToken cancellationToken = default)
        {
            if (await _handle.WriteAsync(sn, carEvent, cancellationToken)) return 1;
            else return 0;
        }

        #region Private Methods

        /// <summary>
        /// Code and SessionID are both set to the serial number, RequestDelay to 5 and Realtime to
        /// true; only IsDownloadConfig varies between callers.
        /// </summary>
        private Task<string> GetSettingAsync(string sn, bool isDownloadConfig, CancellationToken cancellationToken = default)
        {
            ParkSetting setting = new ParkSetting
            {
                IsDownloadConfig = isDownloadConfig,
                Code = sn,
                PushVersion = new Version("3.2.0"),
                RequestDelay = 5,
                Realtime = true,
                SessionID = sn,
            };

            string result = string.Empty;
            // Any exception from ToString is swallowed, so the device receives an empty string
            // instead of a setting.
            try
            {
                result = setting.ToString();
            }
            catch (Exception) { }

            return Task.FromResult(result);
        }
        #endregion
    }
}
