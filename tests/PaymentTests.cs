using System;
using System.Text;
using Xunit;

namespace PaymentDll.Tests
{
    /// <summary>
    /// Runs payment and refund through Payment.cs, the shipped APAY.ini and the stand-ins in stubs/.
    /// </summary>
    public class PaymentTests
    {
        [Fact]
        public void PaymentSendsAmountInFenAndOrderId()
        {
            Payment pay = new Payment();
            string status = pay.payment("12.34", "ORDER-1", "134567890123456789", false, "11");
            Assert.Equal("UNPAID" + "NOT PAID".PadRight(30), status);
            Assert.Equal("000000001234", pay.myPayRep.originalAmount);
            Assert.StartsWith("ORDER-1 ", pay.myPayRep.sysTransactionId);
            // The terminal is the POS code, and a localized reply leaves nothing after its 1229 bytes.
            Assert.EndsWith("终端 0102", pay.myPayRep.reqDescribe.TrimEnd());
            Assert.Equal("", pay.myPayRep.standby5);
        }

        [Fact]
        public void RefundSendsAmountInFenAndOrderId()
        {
            Payment pay = new Payment();
            string status = pay.refund("5", "ORDER-2", "REFUND-2", "000000001234", "14");
            Assert.Equal("UNPAID" + "NOT PAID".PadRight(30), status);
            Assert.Equal("000000000500", pay.myPayRep.originalAmount);
            Assert.StartsWith("ORDER-2 ", pay.myPayRep.sysTransactionId);
            // The terminal is the POS code, and a localized reply leaves nothing after its 1229 bytes.
            Assert.EndsWith("终端 0102", pay.myPayRep.reqDescribe.TrimEnd());
            Assert.Equal("", pay.myPayRep.standby5);
        }

        [Fact]
        public void AmountThatIsNotANumberThrows()
        {
            Assert.Throws<FormatException>(() => new Payment().payment("abc", "ORDER-3", "", false, "11"));
            Assert.Throws<FormatException>(() => new Payment().refund("abc", "ORDER-3", "REFUND-3", "", "14"));
        }

        [Fact]
        public void SubStringCountsBytesAndThrowsPastTheEnd()
        {
            string reply = "订单OK";
            int width = Encoding.Default.GetByteCount("订单");
            Assert.Equal("OK", Payment.SubString(reply, width, 2));
            Assert.ThrowsAny<ArgumentException>(() => Payment.SubString(reply, width, 3));
        }
    }
}
