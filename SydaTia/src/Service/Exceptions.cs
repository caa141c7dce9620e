/*
 * Exception types derived from RalbeVikException. Meeting throws RalbeVikSDKException with the
 * numeric SDK error code as its message, and the internal-server variant carries no message.
 */
namespace SydaTia.Service
{
	public class RalbeVikInternalServerException: RalbeVikException
	{
		public RalbeVikInternalServerException():base()
		{}
	}
	public class RalbeVikSDKException: RalbeVikException
       {
            public RalbeVikSDKException(string message): base(message)
            {

            }
       }
       public class RalbeVikSerivceBizException : RalbeVikException
       {
            public RalbeVikSerivceBizException(string message) : base(message)
            {

            }
       }
}
