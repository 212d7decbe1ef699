using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    ///  Error information reported by the underlying CSDK.
    /// </summary>
    public class SDKErrorInfo
    {
        /// <summary>
        ///  The error subcode.
        /// </summary>
        public readonly SDKErrorSubcode SubCode;

        /// <summary>
        ///  The response code.
        /// </summary>
        public readonly int ResponseCode;

        /// <summary>
        ///  The error string.
        /// </summary>
        public readonly string ErrorStr;

        /// <summary>
        /// The parameter order is subcode, response code, then string. Callers must keep to this
        /// order, because the two codes are not always distinguished by type.
        /// </summary>
        internal SDKErrorInfo(SDKErrorSubcode subCode, int responseCode, string errorStr)
        {
            SubCode = subCode;
            ErrorStr = errorStr;
            ResponseCode = responseCode;
        }

        /// <summary>
        ///  Print out pertinent information to a string.
        /// </summary>
        public override string ToString()
        {
            Utilities.SafeStringBuilder builder = new Utilities.SafeStringBuilder(new System.Text.StringBuilder());
            // The output format is "(Subcode=X, Error string=Y, Response code= N )".
            builder.Append("(Subcode=").Append(SubCode.ToString()).Append(", Error string=");
            builder.Append(ErrorStr).Append(", Response code= ").Append(ResponseCode).Append(" )");
            return builder.ToString();
        }
    }
}
