using VelraTro.Security.Abstractions;
using VelraTro.Security.Hardware.ZKT.Abstractions;
using VelraTro.Security.Model;
using System.ComponentModel.DataAnnotations.Schema;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    /// <summary>
    /// Maps to the USERINFO table; Column names rename properties to the device keys, for example
    /// Privilege to "Pri".
    /// </summary>
    [Table("USERINFO")]
    public class UserInfo : IUserInfo
    {
        /// <summary>
        /// user ID
        /// </summary>
        [Column("PIN")]
        public string Pin { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 权限 0 普通用户;2 登记员;6 管理员;14 超级管理员
        /// </summary>
        [Column("Pri")]
        public int Privilege { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [Column("Passwd")]
        public string Password { get; set; }

        /// <summary>
        /// 卡片
        /// </summary>
        [CommandIgnore]
        public long CardNo { get; set; }

        /// <summary>
        /// Cached encrypted form of CardNo; it is rebuilt when it no longer matches CardNo.
        /// </summary>
        private string _card = string.Empty;

        /// <summary>
        /// 加密卡片号(用于网络传输）；注意：CardNo 與 Card 是相互關聯，設置任意一個，另外一個也會同步設置
        /// </summary>
        public string Card
        {
            // Fills in the card from CardNo on the first read, and again once CardNo has changed.
            get
            {
                var card = this._card;
                if (string.IsNullOrWhiteSpace(card) || Helper.DecryptCard(ref card) != this.CardNo)
                    this._card = Helper.EncryptCard(this.CardNo);

                return this._card;
            }
            set
            {
                // Blank input is ignored, so the card cannot be cleared through this setter.
                if (string.IsNullOrWhiteSpace(value))
                    return;

                this._card = value;

                // DecryptCard takes _card by ref and may rewrite the stored string.
                this.CardNo = Helper.DecryptCard(ref this._card);
            }
        }

        /// <summary>
        /// 分组
        /// </summary>
        [Column("Grp")]
        public string Group { get; set; }

        /// <summary>
        /// TZ
        /// </summary>
        public string TZ { get; set; }

        /// <summary>
        ///  验证方式 0 指纹或密码;1 指纹;2 密码;3 卡;4 指纹和密码;5 指纹或卡;6 指纹和卡;7 密码和卡;8 指纹、卡和密码;9 工号;10 工号和指纹;11 工号和密码;12 工号、指纹和密码;200-300 考勤系统中的验证方式
        /// </summary>
        public int Verify { get; set; }
        
        /// <summary>
        /// ViceCard
        /// </summary>
        public string ViceCard { get; set; }

    }
}
