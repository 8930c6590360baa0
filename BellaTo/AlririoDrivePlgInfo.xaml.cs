/*
 * Shows an info panel for one AlririoDrive tile: an image chosen by resource key plus a
 * description. When a URL is given, a %URL% placeholder in the description becomes a clickable
 * link. The close button hides the tile through the parent AlririoDrivePlg.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
namespace BellaTo
{
    public partial class AlririoDrivePlgInfo : System.Windows.Controls.UserControl
    {
        private string _strDescription;
        private string _strResourceKeyName;
        private string _strURL;
        private AlririoDriveManager.AlririoDriveTiles _iIndex;
        private AlririoDrivePlg _pParent;

        public AlririoDrivePlgInfo(string description, string resourceKeyName, AlririoDriveManager.AlririoDriveTiles index, AlririoDrivePlg parent, string URL = null)
        {
            InitializeComponent();
            this._strDescription = description;
            this._strResourceKeyName = resourceKeyName;
            this._iIndex = index;
            this._pParent = parent;
            this._strURL = URL;
            UpdateUI();
        }

        private void UpdateUI()
        {
            try
            {
                img_Content.Style = (Style)Application.Current.FindResource(_strResourceKeyName);
                if (_strURL == null)
                {
                    tb_Description.Text = _strDescription;
                }
                else
                {
                    // Splits the text around the placeholder; 5 is the length of %URL%. For Go to
                    // %URL% now, the inlines become "Go to ", the link, and " now". A description
                    // without %URL% makes Substring throw, and the catch leaves the description
                    // empty.
                    int index = _strDescription.IndexOf("%URL%");
                    int endIndex = index + 5;
                    string leadingText = _strDescription.Substring(0, index);
                    tb_Description.Inlines.Add(leadingText);
                    Hyperlink hyperlink = new Hyperlink();
                    // new Uri throws for a string that is not an absolute URI; by then the leading
                    // text has already been added.
                    hyperlink.NavigateUri = new System.Uri(_strURL);

                    hyperlink.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(Hyperlink_RequestNavigate);
                    hyperlink.Inlines.Add(_strURL.ToString());
                    tb_Description.Inlines.Add(hyperlink);

                    string trailingText = _strDescription.Substring(endIndex);
                    tb_Description.Inlines.Add(trailingText);
                }
            }
            catch
            {
            }
        }

        private void img_CloseS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hides the whole tile through the parent; a null parent throws inside the empty
                // catch.
                _pParent.SetTileVisibility(false);
            }
            catch
            {
            }
        }

        ///<summary>
        ///Open the link in the web browser
        ///</summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // A Hyperlink outside a navigation host does not navigate by itself, so the URI is
            // opened through the shell. Handled stops further routing of the event.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;

        }
    }
}
