/*
 * Builds a fixed-width text request for a native payment routine, sends it, and slices the
 * fixed-width reply into fields. payment and refund each read the store, operator and POS codes
 * from APAY.ini beside the executable. They pad every field with '#' through getJointStr, join the
 * fields in a fixed order, turn '#' into spaces and call PayTrans. The reply is cut by byte
 * offsets in Encoding.Default through SubString and stored in the shared myPayRep object, and only
 * its first 36 bytes (reqId plus orderStatus) are returned. MyPayReq and MyPayRep only hold the
 * field strings.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace PaymentDll
{
    public class Payment
    {
        /// <summary>
        /// The native routine receives the joined request as ANSI text and writes its reply into
        /// charOut; the callers pass a StringBuilder with capacity 3096, which sets the size of the
        /// buffer it may fill.
        /// </summary>
        [DllImport("APay.dll", EntryPoint = "PayTrans", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int PayTrans(string charIn, StringBuilder charOut);
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// Returns the number of characters copied, not counting the terminating null; a missing
        /// key yields the default string and 0.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        //用#补足到指定长度
        private string getJointStr(long strLen, string str, int size)
        {
            StringBuilder strBuilder = new StringBuilder(str);
            // Appends '#' until the result reaches size, counting from strLen rather than
            // str.Length; for example strLen 3, "abc", size 6 gives "abc###", and (0, "", 30)
            // gives 30 '#'. When strLen is already size or more nothing is added, so an over-long
            // value is kept whole and not cut.
            for (int i = 0; i < size - strLen; i++)
            {
                strBuilder.Append("#");
            }
            return strBuilder.ToString();
        }
        //使用API读取值并补足长度
        private string iniReadJointValue(string section, string key, int size)
        {
            string appPath = System.IO.Path.Combine(Application.StartupPath, "APAY.ini");
            StringBuilder temp = new StringBuilder(500);
            // The copied length is used as strLen, so padding counts from what the INI really
            // held; values beyond 499 characters are cut by the 500-character buffer.
            long length = GetPrivateProfileString(section, key, "", temp, 500, appPath);
            return getJointStr(length, temp.ToString(), size);
        }
        //使用API获取值
        private string iniReadValue(string section, string key)
        {
            string appPath = System.IO.Path.Combine(Application.StartupPath, "APAY.ini");
            StringBuilder temp = new StringBuilder(500);
            // A missing file, section or key gives an empty string, which callers then pad to full
            // width.
            GetPrivateProfileString(section, key, "", temp, 500, appPath);
            return temp.ToString();
        }
        //存储应答值
        public  MyPayRep myPayRep = new MyPayRep();
        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="amountStr">金额</param>
        /// <param name="orderId">订单号</param>
        /// <param name="paySweepingCode">支付码</param>
        /// <param name="isJD">是否京东，京东只有微信与支付宝</param>
        /// <param name="transactionId">交易类型</param>
        /// <returns>返回状态码与描述</returns>
        public string payment(string amountStr, string orderId, string paySweepingCode, bool isJD, string transactionId)
        {
            // Reply buffer for the native call; its capacity bounds how much reply can be written.
            StringBuilder myPayrep = new StringBuilder(3096);
            Payment.MyPayReq reqObj = new MyPayReq();
            reqObj.transactionId = transactionId;
            // The store, operator and POS codes are read from the [System] section on every call,
            // so edits to APAY.ini take effect without a restart.
            string storeNo = iniReadValue("System", "marketid");
            reqObj.productStoreId = getJointStr(storeNo.Length, storeNo, 15);
            string operaNum = iniReadValue("System", "OperaNo");
            reqObj.operatorId = getJointStr(operaNum.Length, operaNum, 15);
            string posNum = iniReadValue("System", "PosNo");
            reqObj.posId = getJointStr(posNum.Length, posNum, 15);
            // The order id is padded to 64; a longer id is kept whole and moves every later field.
            reqObj.onlyOrderId = getJointStr(orderId.Length, orderId, 64);
            // Only transactionId "11" sends the caller's code; any other type sends 30 padding
            // characters and never reads paySweepingCode.
            if (transactionId == "11")
            {
                reqObj.paySweepingCode = getJointStr(paySweepingCode.Length, paySweepingCode, 30);
            }
            else
            {
                reqObj.paySweepingCode = getJointStr(0, "", 30);
            }
            int money_total = Convert.ToInt32(Convert.ToDouble(amountStr) * 100);
            StringBuilder money = new StringBuilder(12);
            money.Append(money_total);
            // Left-pads with zeros to 12 digits: 1234 becomes "000000001234", so the following
            // getJointStr adds nothing.
            while (money.Length < 12)
                money.Insert(0, 0);
            reqObj.amount = getJointStr(money.Length, money.ToString(), 12);
            reqObj.thirdTransactionId = getJointStr(0, "", 64);

            if (transactionId == "14" || transactionId == "15")
            {
                reqObj.refundOrderId = getJointStr(0, "", 64);
            }
            else
            {
                reqObj.refundOrderId = getJointStr(0, "", 64);
            }
            // When isJD is true, originalAmount carries "B" plus 11 padding characters, otherwise
            // "A"; in refund this slot carries the original amount instead.
            if (isJD)
            {
                reqObj.originalAmount = getJointStr(1, "B", 12);
            }
            else
            {
                reqObj.originalAmount = getJointStr(1, "A", 12);
            }
            reqObj.standby1 = getJointStr(0, "", 12);
            reqObj.standby2 = getJointStr(0, "", 12);
            reqObj.standby3 = getJointStr(0, "", 256);
            reqObj.standby4 = getJointStr(0, "", 256);
            reqObj.standby5 = getJointStr(0, "", 256);
            reqObj.standby6 = getJointStr(0, "", 16);
            reqObj.isUpload = getJointStr(1, "0", 1);//0-获取返回结果 1-不获取返回结果；
            reqObj.productInfo = getJointStr(0, "", 2048);//商品信息
            // Field order and widths here define the request layout; after the unpadded
            // transactionId, the padded fields add up to 3148 characters.
            string req = reqObj.transactionId + reqObj.productStoreId + reqObj.operatorId + reqObj.posId +
                reqObj.onlyOrderId + reqObj.paySweepingCode + reqObj.amount + reqObj.thirdTransactionId +
                reqObj.refundOrderId + reqObj.originalAmount + reqObj.standby1 +
                reqObj.standby2 + reqObj.standby3 + reqObj.standby4 + reqObj.standby5
                + reqObj.standby6 + reqObj.isUpload + reqObj.productInfo;


            // Turns padding into spaces; any '#' inside the caller's order id or codes becomes a
            // space too.
            req = req.Replace("#", " ");
            // The int result is not checked; the reply is taken only from myPayrep.
            PayTrans(req, myPayrep);
            // Offsets are bytes in Encoding.Default, each field starting where the previous ends:
            // reqId 0–5, orderStatus 6–35, reqDescribe 36–135, and so on to escapePayPlatform at
            // 1209–1228.
            myPayRep.reqId = SubString(myPayrep.ToString(), 0, 6);
            myPayRep.orderStatus = SubString(myPayrep.ToString(), 6, 30);
            myPayRep.reqDescribe = SubString(myPayrep.ToString(), 36, 100);
            myPayRep.tradeDate = SubString(myPayrep.ToString(), 136, 8);
            myPayRep.tradeTime = SubString(myPayrep.ToString(), 144, 6);
            myPayRep.actualAmount = SubString(myPayrep.ToString(), 150, 12);
            myPayRep.storeDiscountAmount = SubString(myPayrep.ToString(), 162, 12);
            myPayRep.otherDiscountAmount = SubString(myPayrep.ToString(), 174, 12);
            myPayRep.userLoginId = SubString(myPayrep.ToString(), 186, 30);
            myPayRep.partyId = SubString(myPayrep.ToString(), 216, 100);
            myPayRep.sysTransactionId = SubString(myPayrep.ToString(), 316, 64);
            myPayRep.qrCodeimgUrl = SubString(myPayrep.ToString(), 380, 256);
            myPayRep.qrCodeContent = SubString(myPayrep.ToString(), 636, 256);
            myPayRep.qrCodeSmallImgUrl = SubString(myPayrep.ToString(), 892, 256);
            myPayRep.payPlatformType = SubString(myPayrep.ToString(), 1148, 1);
            myPayRep.standby1 = SubString(myPayrep.ToString(), 1149, 12);
            myPayRep.originalAmount = SubString(myPayrep.ToString(), 1161, 12);
            myPayRep.standby2 = SubString(myPayrep.ToString(), 1173, 12);
            myPayRep.standby3 = SubString(myPayrep.ToString(), 1185, 12);
            myPayRep.standby4 = SubString(myPayrep.ToString(), 1197, 12);
            myPayRep.escapePayPlatform = SubString(myPayrep.ToString(), 1209, 20);
            // The remainder after the fixed fields is taken by byte offset too. When the reply is
            // shorter, standby5 keeps its value from an earlier call, because myPayRep is reused.
            if (Encoding.Default.GetByteCount(myPayrep.ToString()) >= 1229)
            {
                // For a 1300-byte reply, standby5 takes bytes 1229 to 1299, that is 71 bytes.
                myPayRep.standby5 = SubString(myPayrep.ToString(), 1229, Encoding.Default.GetByteCount(myPayrep.ToString()) - 1229);
            }

            // Returns the 6-byte reqId followed by the 30-byte orderStatus; all other fields are
            // read from myPayRep.
            return myPayRep.reqId + myPayRep.orderStatus;
        }
        //退款
        public string refund(string amountStr, string orderId, string refundOrderId, string originalAmount, string transactionId)
        {
            // Builds the same layout as payment, but fills refundOrderId and originalAmount from
            // the caller and always sends an empty paySweepingCode.
            StringBuilder myPayrep = new StringBuilder(3096);
            Payment.MyPayReq reqObj = new MyPayReq();
            reqObj.transactionId = transactionId;
            string storeNo = iniReadValue("System", "marketid");
            reqObj.productStoreId = getJointStr(storeNo.Length, storeNo, 15);
            string operaNum = iniReadValue("System", "OperaNo");
            reqObj.operatorId = getJointStr(operaNum.Length, operaNum, 15);
            string posNum = iniReadValue("System", "PosNo");
            reqObj.posId = getJointStr(posNum.Length, posNum, 15);
            reqObj.onlyOrderId = getJointStr(orderId.Length, orderId, 64);
            reqObj.paySweepingCode = getJointStr(0, "", 30);
            // Same cents conversion as in payment: "5" gives 500, padded to "000000000500".
            int money_total = Convert.ToInt32(Convert.ToDouble(amountStr) * 100);
            StringBuilder money = new StringBuilder(12);
            money.Append(money_total);
            while (money.Length < 12)
                money.Insert(0, 0);
            reqObj.amount = getJointStr(money.Length, money.ToString(), 12);
            reqObj.thirdTransactionId = getJointStr(0, "", 64);
 
            // These two values are padded, not cut, so a refund id over 64 characters or an
            // original amount over 12 moves every later field.
            reqObj.refundOrderId = getJointStr(refundOrderId.Length, refundOrderId, 64);
            reqObj.originalAmount = getJointStr(originalAmount.Length, originalAmount, 12);

            reqObj.standby1 = getJointStr(0, "", 12);
            reqObj.standby2 = getJointStr(0, "", 12);
            reqObj.standby3 = getJointStr(0, "", 256);
            reqObj.standby4 = getJointStr(0, "", 256);
            reqObj.standby5 = getJointStr(0, "", 256);
            reqObj.standby6 = getJointStr(0, "", 16);
            reqObj.isUpload = getJointStr(1, "0", 1);//0-获取返回结果 1-不获取返回结果；
            reqObj.productInfo = getJointStr(0, "", 2048);//商品信息

            string req = reqObj.transactionId + reqObj.productStoreId + reqObj.operatorId + reqObj.posId +
                reqObj.onlyOrderId + reqObj.paySweepingCode + reqObj.amount + reqObj.thirdTransactionId +
                reqObj.refundOrderId + reqObj.originalAmount + reqObj.standby1 +
                reqObj.standby2 + reqObj.standby3 + reqObj.standby4 + reqObj.standby5
                + reqObj.standby6 + reqObj.isUpload + reqObj.productInfo;

            req = req.Replace("#", " ");
            PayTrans(req, myPayrep);
            // Reply parsing repeats payment's offsets, so a layout change must be made in both
            // methods.
            myPayRep.reqId = SubString(myPayrep.ToString(), 0, 6);
            myPayRep.orderStatus = SubString(myPayrep.ToString(), 6, 30);
            myPayRep.reqDescribe = SubString(myPayrep.ToString(), 36, 100);
            myPayRep.tradeDate = SubString(myPayrep.ToString(), 136, 8);
            myPayRep.tradeTime = SubString(myPayrep.ToString(), 144, 6);
            myPayRep.actualAmount = SubString(myPayrep.ToString(), 150, 12);
            myPayRep.storeDiscountAmount = SubString(myPayrep.ToString(), 162, 12);
            myPayRep.otherDiscountAmount = SubString(myPayrep.ToString(), 174, 12);
            myPayRep.userLoginId = SubString(myPayrep.ToString(), 186, 30);
            myPayRep.partyId = SubString(myPayrep.ToString(), 216, 100);
            myPayRep.sysTransactionId = SubString(myPayrep.ToString(), 316, 64);
            myPayRep.qrCodeimgUrl = SubString(myPayrep.ToString(), 380, 256);
            myPayRep.qrCodeContent = SubString(myPayrep.ToString(), 636, 256);
            myPayRep.qrCodeSmallImgUrl = SubString(myPayrep.ToString(), 892, 256);
            myPayRep.payPlatformType = SubString(myPayrep.ToString(), 1148, 1);
            myPayRep.standby1 = SubString(myPayrep.ToString(), 1149, 12);
            myPayRep.originalAmount = SubString(myPayrep.ToString(), 1161, 12);
            myPayRep.standby2 = SubString(myPayrep.ToString(), 1173, 12);
            myPayRep.standby3 = SubString(myPayrep.ToString(), 1185, 12);
            myPayRep.standby4 = SubString(myPayrep.ToString(), 1197, 12);
            myPayRep.escapePayPlatform = SubString(myPayrep.ToString(), 1209, 20);
            if (Encoding.Default.GetByteCount(myPayrep.ToString()) >= 1229)
            {
                myPayRep.standby5 = SubString(myPayrep.ToString(), 1229, Encoding.Default.GetByteCount(myPayrep.ToString()) - 1229);
            }

            return myPayRep.reqId + myPayRep.orderStatus;
        }

        /// <summary>
        /// Cuts by byte position, not character position, in the Encoding.Default code page, so
        /// double-byte characters count as two. If startIndex plus length passes the end of the
        /// bytes, GetString throws ArgumentOutOfRangeException; a cut through a double-byte
        /// character decodes to a replacement character.
        /// </summary>
        public static string SubString(string toSub, int startIndex, int length)
        {
            byte[] sourceBytes = Encoding.Default.GetBytes(toSub);
            return Encoding.Default.GetString(sourceBytes, startIndex, length);
        }
        //存储请求值
        public class MyPayReq
        {
            /// <summary>
            /// transactionId is not padded, so its length fixes where every following field starts
            /// in the request.
            /// </summary>
            public string transactionId;//交易类型
            public string productStoreId;//商店代码
            public string operatorId;//商店动态密码
            public string posId;//终端代码
            public string onlyOrderId;//订单号
            public string paySweepingCode;//支付码
            /// <summary>
            /// Holds twelve digits of cents, zero-filled on the left.
            /// </summary>
            public string amount;//金额
            public string thirdTransactionId;//支付平台交易号
            public string refundOrderId;//退款订单号
            public string originalAmount;//原交易金额
            public string standby1;
            public string standby2;
            public string standby3;
            public string standby4;
            public string standby5;
            public string standby6;
            public string isUpload;
            public string productInfo;//商品信息
        }
        //返回值
        public class MyPayRep
        {
            /// <summary>
            /// Filled from reply bytes 0–5; together with orderStatus it forms the string payment
            /// and refund return.
            /// </summary>
            public string reqId;//通讯码
            public string orderStatus;//交易状态描述
            public string reqDescribe;//详细描述
            public string tradeDate;//交易日期
            public string tradeTime;//交易时间
            public string actualAmount;//实际交易金额
            public string storeDiscountAmount;//商家优惠金额
            public string otherDiscountAmount;//其他优惠金额
            public string userLoginId;//支付平台用户账号
            public string partyId;//支付平台用户标识
            public string sysTransactionId;//系统交易号
            public string qrCodeimgUrl;//原始图片路径
            public string qrCodeContent;//图片内容
            public string qrCodeSmallImgUrl;//微缩图片路径
            /// <summary>
            /// A single byte at offset 1148.
            /// </summary>
            public string payPlatformType;//支付方式
            public string standby1;
            public string originalAmount;//原金额
            public string standby2;
            public string standby3;
            public string standby4;
            public string escapePayPlatform;
            public string standby5;//作为商品信息的存储变量
        }
        /// <summary>
        /// Static and set once when the class is first used; the INI helpers combine
        /// Application.StartupPath themselves rather than reading this field.
        /// </summary>
        private static string path = System.Windows.Forms.Application.StartupPath; //获取启动了应用程序的可执行文件的路径
    }
}
