using System;
using PaymentDll;

namespace PaymentExample
{
    /// <summary>
    /// The till's part: pays or refunds one order through PaymentDll and prints the reply.
    /// </summary>
    public class Program
    {
        //pay AMOUNT ORDERID PAYCODE ISJD TRANSACTIONID
        //refund AMOUNT ORDERID REFUNDORDERID ORIGINALAMOUNT TRANSACTIONID
        public static void Main(string[] args)
        {
            Payment pay = new Payment();
            string str;
            if (args[0] == "pay")
            {
                str = pay.payment(args[1], args[2], args[3], Convert.ToBoolean(args[4]), args[5]);
            }
            else
            {
                str = pay.refund(args[1], args[2], args[3], args[4], args[5]);
            }
            Console.WriteLine(str);
            foreach (System.Reflection.FieldInfo field in typeof(Payment.MyPayRep).GetFields())
            {
                Console.WriteLine(field.Name + "=" + field.GetValue(pay.myPayRep));
            }
        }
    }
}
