// Stands in for EOSControl.MtpTransferIncompleteException of the camera vendors' SDK wrappers: an MTP file
// transfer that ended before all its bytes arrived. No camera is ever connected in this stand-in, so it is
// never thrown here.
namespace EOSControl;

public class MtpTransferIncompleteException : IOException
{
    public MtpTransferIncompleteException(string message) : base(message)
    {
    }
}
