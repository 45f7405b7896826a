/*
 * Describes the JSON body a plate-recognition camera uploads, read by Newtonsoft.Json through the
 * JsonProperty names. The request nests three levels. AlarmInfoPlate adds a result object to the
 * fields it inherits from PlateBaseUpload, then comes AlarmInfoPlateResult, then PlateUploadResult
 * with the recognised plate itself. PlateSubscriber walks this same chain to build a VehicleItem:
 * it takes the serial number from AlarmInfoPlate, and the license, colour type, timestamp and
 * image file names from PlateUploadResult. The AlarmInfoPlate type here belongs to the Request
 * namespace and is separate from the reply type of the same name in the Response namespace.
 */
using VelraTro.Model;
using VelraTro.Security.Hardware.ZKT.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VelraTro.Security.Hardware.ZKT.Request
{
    /// <summary>
    /// 车牌识别结果上传请求
    /// </summary>
    public class PlateUploadResultRequest : IRequest
    {
        /// <summary>
        /// 信息
        /// </summary>
        [JsonProperty("AlarmInfoPlate")]
        public AlarmInfoPlate AlarmInfoPlate { get; set; }
    }

    /// <summary>
    /// Top level of the uploaded alarm. SerialNo, which PlateSubscriber reads as the device serial,
    /// is not declared here, so it comes from PlateBaseUpload. If the JSON carries no result key,
    /// Result stays null.
    /// </summary>
    public class AlarmInfoPlate : PlateBaseUpload
    {
        /// <summary>
        /// 信息
        /// </summary>
        [JsonProperty("result")]
        public AlarmInfoPlateResult Result { get; set; }
    }

    /// <summary>
    /// Holds only the PlateResult key; it is the middle link PlateSubscriber passes through between
    /// AlarmInfoPlate and the plate fields.
    /// </summary>
    public class AlarmInfoPlateResult
    {
        /// <summary>
        /// 信息
        /// </summary>
        [JsonProperty("PlateResult")]
        public PlateUploadResult PlateResult { get; set; }
    }

    /// <summary>
    /// Flat recognition record. Integer keys missing from the JSON keep 0 and string or object keys
    /// stay null, so a 0 here can mean either absent or reported as zero. PlateSubscriber keeps
    /// ColorType only when it lies from 1 to 5 and otherwise stores 9. It uses ImageFile as the
    /// vehicle body name and ImageFragmentFile as the head name, and takes TimeStamp.TimeValue as
    /// the lift time when present. GIOOuts is an enumerable, so an absent gioouts key leaves it
    /// null rather than empty.
    /// </summary>
    public class PlateUploadResult
    {
        /// <summary>
        /// 识别出的车牌字符串UTF-8编码
        /// </summary>
        [JsonProperty("license")]
        public string License { get; set; }

        /// <summary>
        /// 车牌颜色index，0颜色未知，颜色序号见车牌颜色定义表
        /// </summary>
        [JsonProperty("colorValue")]
        public int ColorValue { get; set; }

        /// <summary>
        /// 车牌颜色类别，具体数值的含义见车牌颜色定义表
        /// </summary>
        [JsonProperty("colorType")]
        public int ColorType { get; set; }

        /// <summary>
        /// 车牌类型，具体数值的含义见车牌类型定义表
        /// </summary>
        [JsonProperty("type")]
        public int Type { get; set; }

        /// <summary>
        /// 识别结果的置信度，值越高表示越可信，100表示完全可信，0-100整数表示
        /// </summary>
        [JsonProperty("confidence")]
        public int Confidence { get; set; }

        /// <summary>
        /// 车牌区域亮度，0-255表示
        /// </summary>
        [JsonProperty("bright")]
        public int Bright { get; set; }

        /// <summary>
        /// 车牌方向，0表示车牌方向不确定，1表示车牌向左方向倾斜，2表示车牌向上方向倾斜，3表示车牌向右方向倾斜，4表示车牌向下方向倾斜。注意：大部分场景为1和3方向，其他两个方向极少，实际使用中可以不去关心此字段
        /// </summary>
        [JsonProperty("direction")]
        public int Direction { get; set; }

        /// <summary>
        /// 车牌区域位置
        /// </summary>
        [JsonProperty("location")]
        public Location Location { get; set; }

        /// <summary>
        /// 平台处理时间，单位为毫秒
        /// </summary>
        [JsonProperty("timeUsed")]
        public int TimeUsed { get; set; }

        /// <summary>
        /// 扩展结果（根据配置）：车身区域亮度，0-255表示
        /// </summary>
        [JsonProperty("carBright")]
        public int CarBright { get; set; }

        /// <summary>
        /// 扩展结果（根据配置）：车身颜色，具体数值表示的含义见车身颜色定义表
        /// </summary>
        [JsonProperty("carColor")]
        public int CarColor { get; set; }

        /// <summary>
        /// 扩展结果：触发时间，数据结构见时间戳定义
        /// </summary>
        [JsonProperty("timeStamp")]
        public TimeStamp TimeStamp { get; set; }

        /// <summary>
        /// 扩展结果：触发类型，触发触发类型有：1-震动触发，2-线圈触发，3-视频触发，4-补光灯触发
        /// </summary>
        [JsonProperty("triggerType")]
        public int TriggerType { get; set; }

        /// <summary>
        /// 扩展结果：图片文件存放在上报服务器的绝对路径，Shttp上传类型也是绝对存储路径
        /// </summary>
        [JsonProperty("imagePath")]
        public string ImagePath { get; set; }

        /// <summary>
        /// 扩展结果：机器上抓拍图片文件名
        /// </summary>
        [JsonProperty("imageFile")]
        public string ImageFile { get; set; }

        /// <summary>
        /// 扩展结果：机器上抓拍图片文件大小
        /// </summary>
        [JsonProperty("imageFileLen")]
        public int ImageFileLen { get; set; }

        /// <summary>
        /// 扩展结果：机器上抓拍图含车牌截取图片文件名
        /// </summary>
        [JsonProperty("imageFragmentFile")]
        public string ImageFragmentFile { get; set; }

        /// <summary>
        /// 扩展结果：机器上抓拍图含车牌截取图片文件大小
        /// </summary>
        [JsonProperty("imageFragmentFileLen")]
        public int ImageFragmentFileLen { get; set; }

        /// <summary>
        /// 扩展结果：平台的唯一识别ID
        /// </summary>
        [JsonProperty("plateid")]
        public int PlateId { get; set; }

        /// <summary>
        /// 扩展结果：资源类型 1：本地的数据，非0 对应GPU上lincess ID
        /// </summary>
        [JsonProperty("isoffline")]
        public int IsOffline { get; set; }

        /// <summary>
        /// 扩展结果：IO信号输出状态
        /// </summary>
        [JsonProperty("gioouts")]
        public IEnumerable<GIOOutItem> GIOOuts { get; set; }

        /// <summary>
        /// 扩展结果：车牌的真实宽度，单位：毫米
        /// </summary>
        [JsonProperty("plate_true_width")]
        public int PlateTrueWidth { get; set; }

        /// <summary>
        /// 扩展结果：车牌抓拍距离，单位：毫米
        /// </summary>
        [JsonProperty("plate_distance")]
        public int plateDistance { get; set; }

        /// <summary>
        /// 扩展结果：是否伪车牌，0:正常，1:疑似伪造
        /// </summary>
        [JsonProperty("is_fake_plate")]
        public int IsFakePlate { get; set; }

        /// <summary>
        /// 扩展结果：车牌在车辆上的位置，"1,2,3,4,5"代表五个位置，1代表车头左，2代表车头右，3代表车头中，4代表车尾中，5代表车头任意位置，6代表车尾任意位置
        /// </summary>
        [JsonProperty("car_location")]
        public string CarLocation { get; set; }

        /// <summary>
        /// 扩展结果：返回车辆的设计厂商信息 车辆的设计厂商
        /// </summary>
        [JsonProperty("car_brand")]
        public string CarBrand { get; set; }

        /// <summary>
        /// 扩展结果：车辆的设计厂商
        /// </summary>
        [JsonProperty("brand")]
        public int Brand { get; set; }

        /// <summary>
        /// 扩展结果：车辆年款
        /// </summary>
        [JsonProperty("year")]
        public int Year { get; set; }

        /// <summary>
        /// 扩展结果：车标特征码
        /// </summary>
        [JsonProperty("feature_Code")]
        public string FeatureCode { get; set; }
    }
}
