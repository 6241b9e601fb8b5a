/*
 * A list box item that carries two pieces of print-preview state: a landscape flag, which starts
 * false, and a parent flow document string, which starts empty. The class only stores these values
 * and never checks them.
 */
using System;
using System.Windows.Controls;

namespace MivoNo.UserControls.WPF.Print.BusinessObjects
{
    class PreviewContent : ListBoxItem   
    {
        string parentFlowDocument = string.Empty;
        private Boolean _isLandscape = false;

        internal PreviewContent()
        {
            _isLandscape = false;
        }

        internal bool IsLandscape
        {
            get
            {
                return _isLandscape;
            }
            set
            {
                _isLandscape = value;
            }
        }

        public string ParentFlowDocument
        {
            get
            {
                return parentFlowDocument;
            }

            set
            {
                parentFlowDocument = value;
            }
        }
    }
}
