/* Stand-in for APay.dll, the vendor's payment library, which is not on these machines: built
   into libAPay.so, which Mono loads for DllImport("APay.dll"). It reaches no payment platform
   and answers every request as not paid. */
#include <stdio.h>
#include <string.h>
#include <time.h>

/* The request's fields after the unpadded transaction type take 3148 characters. */
#define REQ_FIXED 3148
#define REQ_POS_ID 30
#define REQ_ORDER_ID 45
#define REQ_AMOUNT 139
#define REP_LENGTH 1229

/* Writes the 1229-character not-paid reply for charIn into charOut, then NUL. */
int PayTrans(const char *charIn, char *charOut)
{
    const char *fields = charIn + strlen(charIn) - REQ_FIXED;
    char describe[101];
    char stamp[16];
    time_t now = time(NULL);
    memset(charOut, ' ', REP_LENGTH);
    charOut[REP_LENGTH] = '\0';
    memcpy(charOut, "UNPAID", 6);
    memcpy(charOut + 6, "NOT PAID", 8);
    /* reqDescribe, in UTF-8 as a localized platform answers: "not paid, no payment platform,
       terminal" and the posId that was sent */
    snprintf(describe, sizeof describe, "未支付，没有支付平台。终端 %.15s", fields + REQ_POS_ID);
    memcpy(charOut + 36, describe, strlen(describe));
    /* tradeDate and tradeTime */
    strftime(stamp, sizeof stamp, "%Y%m%d%H%M%S", localtime(&now));
    memcpy(charOut + 136, stamp, 14);
    /* actualAmount, storeDiscountAmount and otherDiscountAmount */
    memset(charOut + 150, '0', 36);
    /* sysTransactionId is the onlyOrderId, originalAmount the amount */
    memcpy(charOut + 316, fields + REQ_ORDER_ID, 64);
    memcpy(charOut + 1161, fields + REQ_AMOUNT, 12);
    return 0;
}
