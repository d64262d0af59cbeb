/*
 * Button and icon choices for the message boxes; the NS variants pair with TIMessageBoxNS and the
 * plain ones with TIMessageBox, with identical members in identical order.
 */
namespace MelleTor
{
    public enum TIMessageBoxButton
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel,
        None
    }

    public enum TIMessageBoxButtonNS
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel,
        None
    }

    public enum TIMessageBoxImage
    {
        Warning,
        Question,
        Information,
        Error,
        None
    }

    public enum TIMessageBoxImageNS
    {
        Warning,
        Question,
        Information,
        Error,
        None
    }
}
