namespace DaldeZo.VelsaTec.Model
{
    /// <summary>
    /// 支付信息
    /// </summary>
    public class PaymentInfo
    {
        /// <summary>
        /// 支付id
        /// </summary>
        public long paymentId;
        /// <summary>
        /// 商品id
        /// </summary>
        public long goodsId;
        /// <summary>
        /// 商品名称
        /// </summary>
        public string goodsName;
        /// <summary>
        /// 支付时间
        /// </summary>
        public string paymentTime;
        /// <summary>
        /// 支付金额
        /// </summary>
        public float amount;
        /// <summary>
        /// 有效天数
        /// </summary>
        public int validDays;
        /// <summary>
        /// 开始时间
        /// </summary>
        public string validFrom;
        /// <summary>
        /// 到期时间
        /// </summary>
        public string validTo;
    }
}
