/*
 * Shared numeric result codes that the response builders compare against, and a set of date and
 * time pattern strings gathered into one array for callers that try several layouts.
 */
namespace DotnetLib.Constant
{
    public class HttpErrorCode
    {
        /// <summary>
        /// Success is the only code HttpResponse treats as a successful outcome: zero here, and the
        /// text "0" in its string overloads.
        /// </summary>
        public const int Success = 0;
        public const int DataInvalid = -1;
        public const int LoginFail = -2;
        public const int Error = -3;
        public const int LoginRequired = -4;
        public const int NoPermission = -5;
        public const int SignatureInvalid = -6;
        public const int NoGift = -7;
        /// <summary>
        /// Shares -5 with NoPermission, so a client cannot tell these two apart from the number
        /// alone.
        /// </summary>
        public const int NumberOfPredictInvalid = -5;
        /// <summary>
        /// Shares -6 with SignatureInvalid in the same way.
        /// </summary>
        public const int SessionExpired = -6;
        public const int UsernameOrPassWrong = -8;
        public const int Subcribered = -9;
        public const int TryAfter2Min = -12;
        public const int OtpInvalid = -13;
        /// <summary>
        /// Holds all fourteen patterns in their numbered order, not their declaration order; it can
        /// reference constants declared below because const values are fixed at compile time.
        /// </summary>
        public static readonly string[] ListDateTimeFormat =
        {
            DateTimeFormart1,
            DateTimeFormart2,
            DateTimeFormart3,
            DateTimeFormart4,
            DateTimeFormart5,
            DateTimeFormart6,
            DateTimeFormart7,
            DateTimeFormart8,
            DateTimeFormart9,
            DateTimeFormart10,
            DateTimeFormart11,
            DateTimeFormart12,
            DateTimeFormart13,
            DateTimeFormart14
        };
        public const string DateTimeFormart1 = "dd/MM/yyyy HH:mm:ss";
        public const string DateTimeFormart2 = "MMMM yyyy";
        public const string DateTimeFormart3 = "dd/MM";
        public const string DateTimeFormart4 = "HH:mm";
        public const string DateTimeFormart7 = "dd/MM/yyyy HH:mm";
        public const string DateTimeFormart5 = "yyyy-MM-dd";
        /// <summary>
        /// Produces fourteen digits with no separators, running from the year down to the seconds.
        /// </summary>
        public const string DateTimeFormart6 = "yyyyMMddHHmmss";
        public const string DateTimeFormart8 = "yyyy-MM-ddTHH:mm:ss";
        public const string DateTimeFormart9 = "yyyy-MM-ddTHH:mm";
        
        public const string DateTimeFormart10 = "yyyy_MM_dd";
        public const string DateTimeFormart11 = "yyyy_MM";
        
        public const string DateTimeFormart12 = "dd/MM/yyyy";
        /// <summary>
        /// T and Z are not format specifiers, so both are written as literal text; formatting does
        /// not convert the value to UTC before writing Z.
        /// </summary>
        public const string DateTimeFormart13 = "yyyy-MM-ddTHH:mm:ss.fffZ";
        /// <summary>
        /// MMMM gives the full month name in the active culture, and d gives the day without a
        /// leading zero.
        /// </summary>
        public const string DateTimeFormart14 = "yyyy-MMMM-d";
    }
}
