/*
 * Reports the result of a password prompt through one event, PPCIPPasswdInputChanged. CancelInput
 * raises it with IsSubmit false and an empty password, and SubmitInputWithPassword raises it with
 * IsSubmit true and the given password. Each call builds a new argument object, and nothing is
 * raised while no handler is attached.
 */
using System.Windows;
using System.Xml.Serialization;

namespace RealPresenceContent.ViewModel.PPCIP
{
    public class PPCIPPasswdInputEventArgs:System.EventArgs
    {
        /// <summary>
        /// Listeners check this first; when it is false, Password is an empty string.
        /// </summary>
        public bool IsSubmit { get; set; }
        public string Password { get; set; }

        public PPCIPPasswdInputEventArgs()
        {
        }
    }

    public class PPCIPInputPasswdBoxViewModel : ViewModelBase
    {
        UIElement _element;

        public event System.EventHandler<PPCIPPasswdInputEventArgs> PPCIPPasswdInputChanged;

        public PPCIPInputPasswdBoxViewModel(UIElement element)
        {
            _element = element;
        }

        public void CancelInput()
        {
            PPCIPPasswdInputEventArgs _eventArgs = new PPCIPPasswdInputEventArgs();
            _eventArgs.IsSubmit = false;
            _eventArgs.Password = "";
            if (PPCIPPasswdInputChanged != null)
            {
                PPCIPPasswdInputChanged(this, _eventArgs);
            }
        }

        public void SubmitInputWithPassword(string password)
        {
            PPCIPPasswdInputEventArgs _eventArgs = new PPCIPPasswdInputEventArgs();
            _eventArgs.IsSubmit = true;
            // Passed on as given, with no check for null or empty, so a listener must handle those
            // cases itself.
            _eventArgs.Password = password;
            if (PPCIPPasswdInputChanged != null)
            {
                PPCIPPasswdInputChanged(this, _eventArgs);
            }
        }
    }
}
