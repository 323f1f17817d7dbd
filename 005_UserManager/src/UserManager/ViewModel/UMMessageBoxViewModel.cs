/*
 * Models an in-app message box. UMMessageBoxDetails holds the text, icon, button set and optional
 * callbacks with a shared parameter. UMMessageBoxViewModel turns these into visibility flags and
 * OK, Yes and No commands. Each command first runs its callback and then closes the box by
 * clearing the owner's MessageBoxViewModel.
 */
using System;
using System.Web;
using System.Windows.Input;
using UserManager.ViewModel;

namespace UserManager.ViewModel
{
    public enum UMMessageBoxIcon
    {
        /// <summary>
        /// No visibility flag matches None, so no icon is shown.
        /// </summary>
        None,
        Info,
        Warning,
        Error,
        Question
    }
    public enum UMMessageBoxButtons
    {
        /// <summary>
        /// OK shows only the OK button, and YesNo shows the Yes and No buttons.
        /// </summary>
        OK,
        YesNo,
    }
    public class UMMessageBoxDetails
    {
        public UMMessageBoxIcon Icon { get; private init; }
        public UMMessageBoxButtons Btns { get; private init; }
        public string Message { get; private init; }
        private Action<object?>? ActionOnYes { get; init; }
        private Action<object?>? ActionOnNo { get; init; }
        /// <summary>
        /// Passed unchanged to whichever callback runs.
        /// </summary>
        private object? Param { get; init; }
        /// <summary>
        /// Both callbacks are optional; a missing one makes its button only close the box.
        /// </summary>
        public UMMessageBoxDetails(string message, UMMessageBoxIcon icon = UMMessageBoxIcon.None, UMMessageBoxButtons btns = UMMessageBoxButtons.OK, Action<object?>? onYes = null, Action<object?>? onNo = null, object? param = null)
        {
            Message = message;
            Icon = icon;
            Btns = btns;
            ActionOnYes = onYes;
            ActionOnNo = onNo;
            Param = param;
        }
        public void OnYes()
        {
            ActionOnYes?.Invoke(Param);
        }
        public void OnNo()
        {
            ActionOnNo?.Invoke(Param);
        }
        public void OnOk()
        {
            // OK reuses the Yes callback, so one onYes action serves both button sets.
            ActionOnYes?.Invoke(Param);
        }
    }
    public class UMMessageBoxViewModel : UserManagerViewModelBase
    {
        private UMMessageBoxDetails _details;

        public UMMessageBoxViewModel(UserManagerViewModel userManager, UMMessageBoxDetails details) : base(userManager)
        {
            _details = details;
        }

        #region UI Only

        public bool ShowInfoIcon => _details.Icon == UMMessageBoxIcon.Info;
        public bool ShowWarningIcon => _details.Icon == UMMessageBoxIcon.Warning;
        public bool ShowErrorIcon => _details.Icon == UMMessageBoxIcon.Error;
        public bool ShowQuestionIcon => _details.Icon == UMMessageBoxIcon.Question;
        public bool ShowOKBtn => _details.Btns == UMMessageBoxButtons.OK;
        public bool ShowYesBtn => _details.Btns == UMMessageBoxButtons.YesNo;
        public bool ShowNoBtn => _details.Btns == UMMessageBoxButtons.YesNo;
        public string Message => _details.Message;
        #endregion
        #region Commands

        private ICommand? _OKCommand = null;
        public ICommand OKCommand
        {
            get
            {
                if (_OKCommand == null)
                    _OKCommand = new RelayCommand(param => DoOk());

                return _OKCommand;
            }
        }

        private ICommand? _YesCommand = null;
        public ICommand YesCommand
        {
            get
            {
                if (_YesCommand == null)
                    _YesCommand = new RelayCommand(param => DoYes());

                return _YesCommand;
            }
        }

        private ICommand? _NoCommand = null;
        public ICommand NoCommand
        {
            get
            {
                if (_NoCommand == null)
                    _NoCommand = new RelayCommand(param => DoNo());

                return _NoCommand;
            }
        }

        private void DoOk()
        {
            _details.OnOk();
            DoComplete();
        }
        private void DoYes()
        {
            _details.OnYes();
            DoComplete();
        }

        private void DoNo()
        {
            _details.OnNo();
            DoComplete();
        }

        private void DoComplete()
        {
            // This runs after the callback, so if the callback sets MessageBoxViewModel, this line
            // clears it again.
            _userManager.MessageBoxViewModel = null;
        }
        #endregion
    }
}
