/*
 * Error panel that binds to its own properties and shows a message from the assembly's local
 * translations above two buttons. Close ends the whole process. Try again raises a static event
 * for the hosting code to handle, so this control does not perform the retry itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.Common.Security;
using DorroNo.Commands;

namespace DorroNo
{
    /// <summary>
    /// Interaction logic for UCErrorMessage.xaml
    /// </summary>
    public partial class UCErrorMessage : UserControl
    {
        #region Fields
        private RelayCommand _closeCommand;
        private RelayCommand _tryAgainCommand;
        #endregion

        #region Constructor
        public UCErrorMessage()
        {
            InitializeComponent();

            // Binding to itself lets the XAML read the text properties and commands below
            // directly.
            this.DataContext = this;
        }
        #endregion

        #region Properties
        public string ErrorMsg
        {
            get
            {
                // Read from the embedded translations; if the entry is missing, the key itself is
                // shown.
                return Translation.GetDefectCodeTranslationFor("DorroNo_ErrorLoadContent");
            }
        }

        public string TryAgainTxt
        {
            get
            {
                // Shared translations, with English fallbacks used only if the lookup throws.
                return Translation.GetLocalizedStr("GLB_TryAgain", "Try again", true);
            }
        }

        public string CloseTxt
        {
            get
            {
                return Translation.GetLocalizedStr("GLB_Close", "Close", true);
            }
        }

        public RelayCommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    // Created on first access and cached, so bindings receive the same command
                    // instance.
                    _closeCommand = new RelayCommand(param =>
                    {
                        OnRequestWindowClose();
                    });
                }

                return _closeCommand;
            }
        }

        public RelayCommand TryAgainCommand
        {
            get
            {
                if (_tryAgainCommand == null)
                {
                    _tryAgainCommand = new RelayCommand(param =>
                    {
                        OnRequestTryAgain();
                    });
                }

                return _tryAgainCommand;
            }
        }
        #endregion

        #region Actions
        void OnRequestWindowClose()
        {
            // Terminates the process with exit code 0 rather than just closing this control's
            // window.
            Environment.Exit(0);
        }

        static public event EventHandler TryAgainUIEvent;

        void OnRequestTryAgain()
        {
            if (TryAgainUIEvent != null)
            {
                // The event is static and raised with a null sender and null arguments, so
                // subscribers cannot tell which instance fired it, and every subscriber from any
                // instance is notified.
                TryAgainUIEvent(null, null);
            }
        }
        #endregion
    }
}
