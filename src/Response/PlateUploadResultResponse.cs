/*
 * Builds the reply sent back after a plate upload, serialised under the key
 * Response_AlarmInfoPlate. One success flag drives the reply: it sets info to ok or error and
 * is_pay to true or false. Only when a manual trigger is being answered does it also set
 * manualTrigger to ok or error. The plateid and channelNum values are echoed exactly as given, and
 * Success and Fail are shorthands for the two flag values.
 */
using VelraTro.Model;
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.ZKT.Response
{
    /// <summary>
    /// 车牌识别结果上传响应
    /// </summary>
    public class PlateUploadResultResponse : IResponse
    {
        public PlateUploadResultResponse(bool isSuccessful, int plateid, int channelNum, bool manualTrigger)
        {
            AlarmInfoPlate = new AlarmInfoPlate();
            AlarmInfoPlate.Info = isSuccessful ? "ok" : "error";
            AlarmInfoPlate.Plateid = plateid;
            AlarmInfoPlate.ChannelNum = channelNum;
            AlarmInfoPlate.IsPay = isSuccessful ? "true" : "false";
            // When manualTrigger is false the property stays null, and the Ignore settings on its
            // JsonProperty drop the key from the serialised output.
            if (manualTrigger) AlarmInfoPlate.ManualTrigger = isSuccessful ? "ok" : "error";
        }

        /// <summary>
        /// Same result as Success() with defaults: info ok, is_pay true, plateid and channelNum 0,
        /// and no manualTrigger key.
        /// </summary>
        public PlateUploadResultResponse() : this(true, 0, 0, false) { }

        [JsonProperty("Response_AlarmInfoPlate")]
        public AlarmInfoPlate AlarmInfoPlate { get; set; }

        /// <summary>
        /// 车牌识别结果上传返回成功
        /// </summary>
        public static PlateUploadResultResponse Success(int plateid = 0, int channelNum = 0, bool manualTrigger = false) => new PlateUploadResultResponse(true, plateid, channelNum, manualTrigger);

        /// <summary>
        /// 车牌识别结果上传返回失败
        /// </summary>
        public static PlateUploadResultResponse Fail(int plateid = 0, int channelNum = 0, bool manualTrigger = false) => new PlateUploadResultResponse(false, plateid, channelNum, manualTrigger);
    }

    public class AlarmInfoPlate
    {
        /// <summary>
        /// 必须回复平台字符串ok表示成功接收处理完本次车牌识别数据，是表示收到数据但是无权限放行
        /// </summary>
        [JsonProperty("info")]
        public string Info { get; set; }

        /// <summary>
        /// 车牌唯一识别ID，回复识别结果时必须返回该值
        /// </summary>
        [JsonProperty("plateid")]
        public int Plateid { get; set; }
        /// <summary>
        /// 当前相机序号，回复识别结果时必须返回该值
        /// </summary>
        [JsonProperty("channelNum")]
        public int ChannelNum { get; set; }
        /// <summary>
        /// 继电器开关状态设置，字符串类型：true打开继电器开关false不开继电器开关，自闭合版本默认false
        /// </summary>
        [JsonProperty("is_pay")]
        public string IsPay { get; set; }

        /// <summary>
        /// 是否为手动触发  "error",表示手动触发失败，非此值表示手动触发成功
        /// </summary>
        [JsonProperty("manualTrigger", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ManualTrigger { get; set; }
    }
}
