/*
 * Rebuilds an HTTP request body of tagged lines into one string property per tag. Each line's
 * first word, such as OPLOG or USER, selects a property case-insensitively, by its Column name or
 * by its property name. All lines that share a word are joined into that property's text. The
 * reflected property list is cached in a static field across calls. The body is rewound before and
 * after copying whenever it can seek.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    internal class OperLogRequest
    {
        [Column("OPLOG")]
        public string OperLog { get; set; }

        [Column("USER")]
        public string UserInfo { get; set; }

        [Column("FP")]
        public string Fingerprint { get; set; }

        [Column("FACE")]
        public string FaceInfo { get; set; }

        [Column("FVEIN")]
        public string FingerVein { get; set; }

        [Column("USERPIC")]
        public string UserPicInfo { get; set; }

        [Column("BIOPHOTO")]
        public string BioPhoto { get; set; }

        private static readonly Type OperLogRequestType = typeof(OperLogRequest);

        private const BindingFlags flags = BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.SetProperty;
        private static PropertyInfo[] Properties = null;

        /// <summary>
        /// Returns null when no line has a key; otherwise it sets only the properties whose keys
        /// appeared.
        /// </summary>
        public static async Task<OperLogRequest> GetOperLogRequestAsync(HttpContext httpContext, Encoding encoding)
        {
            string line;
            var idx = 0;
            try
            {
                if (null == Properties || 0 == Properties.Length)
                    Properties = OperLogRequestType.GetProperties(flags);

                if (null == Properties || 0 == Properties.Length)
                    return null;

                var dic = new Dictionary<string, StringBuilder>(StringComparer.OrdinalIgnoreCase);

                var propertyDic = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);

                await using var stream = new System.IO.MemoryStream();

                // Rewinding before the copy makes it start at byte 0 even after an earlier read,
                // and rewinding after it leaves the body readable for code that runs next.
                if (httpContext.Request.Body.CanSeek)
                    httpContext.Request.Body.Seek(0, System.IO.SeekOrigin.Begin);

                await httpContext.Request.Body.CopyToAsync(stream);

                if (httpContext.Request.Body.CanSeek)
                    httpContext.Request.Body.Seek(0, System.IO.SeekOrigin.Begin);

                // The copy leaves the memory stream at its end, so it must go back to 0 before the
                // reader starts.
                if (stream.CanSeek)
                    stream.Seek(0, System.IO.SeekOrigin.Begin);

                using var reader = new System.IO.StreamReader(stream, encoding);

                PropertyInfo p = null;

                StringBuilder sb = null;

                while (null != (line = await reader.ReadLineAsync()))
                {
                    p = null;
                    sb = null;

                    // The key ends at the first space. A line with no space gives idx -1 and is
                    // skipped, and so does a line that starts with a space, which gives idx 0.
                    idx = line.IndexOf(' ');
                    if (idx <= 0) 
                        continue;

                    var key = line.Substring(0, idx).Trim();

                    line = line.Remove(0, idx + 1).Trim();

                    // Keys already matched skip the reflection search; a key that matched nothing
                    // is searched again on each of its lines.
                    if (propertyDic.ContainsKey(key))
                        p = propertyDic[key];

                    if (null == p)
                    {
                        // A Column name match is tried first and the property name second, so both
                        // OPLOG and OperLog select OperLog.
                        p = Properties.FirstOrDefault(x =>
                        {
                            var attribute = x.GetCustomAttribute<ColumnAttribute>(true);
                            if (null != attribute && attribute.Name.Equals(key, StringComparison.OrdinalIgnoreCase))
                                return true;

                            return x.Name.Equals(key, StringComparison.OrdinalIgnoreCase);
                        });

                        if (propertyDic.ContainsKey(key))
                            propertyDic[key] = p;
                        else
                            propertyDic.Add(key, p);
                    }

                    if (dic.ContainsKey(key))
                        sb = dic[key];

                    if (null == sb)
                        sb = new StringBuilder();

                    // Every line gets a trailing newline, so the lines OPLOG a and OPLOG b build a
                    // and b on two separate lines.
                    sb.Append($"{line}\n");

                    if (dic.ContainsKey(key))
                        dic[key] = sb;
                    else
                        dic.Add(key, sb);
                }

                if (null != dic)
                {
                    if (dic.Count <= 0)
                        return null;

                    OperLogRequest result = null;

                    var text = string.Empty;
                    foreach (var item in dic)
                    {
                        // Trim removes the final newline; a key whose text is blank after trimming
                        // is skipped.
                        text = item.Value?.ToString()?.Trim();

                        if (string.IsNullOrWhiteSpace(text)) 
                            continue;

                        p = propertyDic[item.Key];

                        if (null == p) 
                            continue;

                        // The result is created only when the first property is set, which is why
                        // a body with no matching key returns null.
                        result ??= new OperLogRequest();

                        p.SetValue(result, text);
                    }

                    return result;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return null;
        }
    }
}
