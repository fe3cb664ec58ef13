/*
 * Defines two bindable item types and the library page that hosts a side menu and a content frame.
 * CategoryInfo and TagInfo raise PropertyChanged for their check and label properties, so bindings
 * on those properties update when they change. The Library page creates its radio and playing
 * sub-pages in the constructor, navigates to the radio page first, and routes button clicks
 * through NavigateSubPage. Its side column is animated between widths of 200 and 35, with the open
 * state kept in isSubMenuOpend and the IsOpenSubMenu setting. An ad browser is shown only while
 * the menu is open.
 */
using CyviMex.Common;
using CyviMex.DB;
using System;
using System.ComponentModel;
using System.Reflection.Emit;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using WpfAnimatedGif;
using System.Windows.Media.Animation;
using System.Security.RightsManagement;
using System.Web;
using System.Runtime.Remoting.Contexts;
using WinForms = System.Windows.Forms;

namespace CyviMex.UI.Pages.Library
{
    /// <summary>
    /// Only isChecked, newChecked and nameWithCnt notify. name, id and cnt are plain
    /// auto-properties, so a binding does not see changes made to them after it has read them.
    /// nameWithCnt is set on its own, and nothing here derives it from name and cnt.
    /// </summary>
    public class CategoryInfo : INotifyPropertyChanged
    {
        public string name { get; set; }
        public string id { get; set; }
        public string cnt { get; set; }
        /// <summary>
        /// The backing values are private auto-properties; assigning them directly skips the
        /// notification that the public setters raise.
        /// </summary>
        private bool _isChecked { get; set; }
        private bool _newChecked { get; set; }
        private string _nameWithCnt { get; set; }

        public bool isChecked
        {
            get
            {
                return this._isChecked;
            }
            set
            {
                this._isChecked = value;
                OnPropertyChanged("isChecked");
            }
        }

        public bool newChecked
        {
            get
            {
                return this._newChecked;
            }
            set
            {
                this._newChecked = value;
                OnPropertyChanged("newChecked");
            }
        }

        public string nameWithCnt
        {
            get
            {
                return this._nameWithCnt;
            }
            set
            {
                this._nameWithCnt = value;
                OnPropertyChanged("nameWithCnt");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Skips raising the event when no handler is attached. The name passed must match the
        /// property name for WPF bindings to refresh.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged == null) { return; }
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
    /// <summary>
    /// Follows the same notification pattern as CategoryInfo, but only isChecked raises
    /// PropertyChanged.
    /// </summary>
    public class TagInfo : INotifyPropertyChanged
    {
        public string name { get; set; }
        public string id { get; set; }
        public string cnt { get; set; }
        private bool _isChecked { get; set; }

        public bool isChecked
        {
            get
            {
                return this._isChecked;
            }
            set
            {
                this._isChecked = value;
                OnPropertyChanged("isChecked");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged == null) { return; }
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    public partial class Library : Page
    {
        public Video VideoPage;
        public Music MusicPage;
        public Radio RadioPage;
        public Pages.Video.Playing PlayingPage;
        public CategoryEdit CategoryEditPage;

        private MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
        private Storyboard closeSubMenuStoryboard = new Storyboard();
        private Storyboard openSubMenuStoryboard = new Storyboard();
        /// <summary>
        /// Starts true, so on load a saved open state leaves the column at its XAML width and only
        /// a saved closed state animates.
        /// </summary>
        private bool isSubMenuOpend = true;
        /// <summary>
        /// Cleared by the first Navigated event, which follows the constructor's navigation to the
        /// radio page, so building the page does not add a history entry.
        /// </summary>
        private bool isInitializeFrameContent = true;

        public Library()
        {
            InitializeComponent();

            InitializePages();
            SetFrameContent();            
        }

        /// <summary>
        /// The radio and playing pages are created once here and reused on every navigation to
        /// them, so each keeps its state between visits.
        /// </summary>
        private void InitializePages()
        {
            RadioPage = new Radio();
            PlayingPage = new Pages.Video.Playing();
        }

        /// <summary>
        /// The key is lowercased first, so "Radio", "radio" and "LibraryRadio" all reach the radio
        /// case; a key with no matching case leaves the frame unchanged.
        /// </summary>
        public void NavigateSubPage(string subPage)
        {
            switch (subPage.ToLower())
            {
                case "libraryradio":
                case "radio":
                    // ResetRadioLibrary runs before every navigation to the radio page, not only
                    // the first, including the initial one from the constructor.
                    RadioPage.ResetRadioLibrary();
                    LibraryContentFrame.Navigate(RadioPage);
                    break;
                case "libraryplaying":
                    LibraryContentFrame.Navigate(PlayingPage);
                    break;
            }
        }

        public void ResetCategory()
        {
           
        }

        
        private async Task sleepAsync(int milliseconds)
        {
            await Task.Delay(milliseconds);
        }


        private void SetFrameContent()
        {
            NavigateSubPage("libraryradio");
        }

        /// <summary>
        /// Always rebuilds the storyboard, which animates from the current width to 200. It only
        /// starts when the menu is closed, and any close animation is stopped first so only one
        /// animation drives the width. Example: at width 35 with duration 0.3, the column grows to
        /// 200 over 0.3 seconds, then Completed calls SwitchVisibilityAdWebBrowser(true), which
        /// shows the browser because isSubMenuOpend is already true.
        /// </summary>
        private void OpenSubMenu(double beginTime, double duration)
        {
            GridLengthAnimation gla = new GridLengthAnimation()
            {
                From = SideMenuColumn.Width,
                To = new GridLength(200),
                BeginTime = TimeSpan.FromSeconds(beginTime),
                Duration = TimeSpan.FromSeconds(duration)
            };
            openSubMenuStoryboard = new Storyboard();
            openSubMenuStoryboard.Children.Add(gla);
            Storyboard.SetTarget(gla, SideMenuColumn);
            Storyboard.SetTargetProperty(gla, new PropertyPath(ColumnDefinition.WidthProperty));
            openSubMenuStoryboard.Completed += (c, e) =>
            {
                SwitchVisibilityAdWebBrowser(true);
            };

            if (!isSubMenuOpend)
            {
                closeSubMenuStoryboard.Stop();
                openSubMenuStoryboard.Begin();

                // Set right after Begin and before the animation ends, so the Completed handler
                // sees the open state when it checks isSubMenuOpend.
                isSubMenuOpend = true;
                Properties.Settings.Default.IsOpenSubMenu = true;
            }
        }
        /// <summary>
        /// Hides the ad browser first, then shrinks the column to 35; the empty Completed handler
        /// adds no further step.
        /// </summary>
        private void CloseSubMenu(double beginTime, double duration)
        {
            GridLengthAnimation gla = new GridLengthAnimation()
            {
                From = SideMenuColumn.Width,
                To = new GridLength(35),
                BeginTime = TimeSpan.FromSeconds(beginTime),
                Duration = TimeSpan.FromSeconds(duration)
            };
            closeSubMenuStoryboard = new Storyboard();
            closeSubMenuStoryboard.Children.Add(gla);
            Storyboard.SetTarget(gla, SideMenuColumn);
            Storyboard.SetTargetProperty(gla, new PropertyPath(ColumnDefinition.WidthProperty));
            closeSubMenuStoryboard.Completed += (c, e) =>
            {
            };

            if (isSubMenuOpend)
            {
                SwitchVisibilityAdWebBrowser(false);
                openSubMenuStoryboard.Stop();
                closeSubMenuStoryboard.Begin();

                isSubMenuOpend = false;
                Properties.Settings.Default.IsOpenSubMenu = false;
            }
        }

        /// <summary>
        /// Only the radio toggle is cleared here, so the given button ends up checked and the radio
        /// button unchecked unless it is the button passed in.
        /// </summary>
        private void ChangeSideMenuSelection(System.Windows.Controls.Primitives.ToggleButton btn)
        {
            RadioLibraryButton.IsChecked = false;

            btn.IsChecked = true;
        }

        /// <summary>
        /// Even when asked to show the browser, this keeps it collapsed unless isSubMenuOpend is
        /// true; hiding always collapses it. For example, SwitchVisibilityAdWebBrowser(true) while
        /// the menu is closed leaves the browser collapsed.
        /// </summary>
        public void SwitchVisibilityAdWebBrowser(bool visible)
        {
            if (visible)
            {
                if (isSubMenuOpend)
                {
                    FormsHost_AdWebBrowser_Library.Visibility = Visibility.Visible;
                }
                else
                {
                    FormsHost_AdWebBrowser_Library.Visibility = Visibility.Collapsed;
                }                                
            }
            else
            {
                FormsHost_AdWebBrowser_Library.Visibility = Visibility.Collapsed;
            }
        }


        #region Event
        /// <summary>
        /// Applies the saved menu state instantly, because with duration 0 the width jumps straight
        /// to its target. Example: with IsOpenSubMenu false, CloseSubMenu(0, 0) sees isSubMenuOpend
        /// true, hides the browser and sets the width to 35 at once.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.IsOpenSubMenu)
            {
                OpenSubMenu(0, 0);
            }
            else
            {
                CloseSubMenu(0, 0);
            }

            // Sends the page's runtime type name, here "Library", together with the main window's
            // physicalAddress value on every Loaded event.
            WebAnalytics.Send(this.GetType().Name, mainWindow.physicalAddress);
        }

        /// <summary>
        /// Every navigation after the first records "library." plus the page title in the global
        /// history and reports it to the main window; for a page titled X the tag is "library.X".
        /// Only the radio page has a toggle to sync, so other pages leave the side-menu selection
        /// as it was.
        /// </summary>
        private void LibraryContentFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            var page = e.Content as Page;

            if (isInitializeFrameContent)
            {
                isInitializeFrameContent = false;
            }
            else
            {
                string tag = "library." + page.Title;
                mainWindow.GlobalMenu.AddPageHistory(tag);
                mainWindow.GetPageShowing(tag);
            }

            if (page == RadioPage) ChangeSideMenuSelection(RadioLibraryButton);
        }

        /// <summary>
        /// Toggles the menu with a 0.3-second animation, in the direction opposite to the current
        /// isSubMenuOpend.
        /// </summary>
        private void SubMenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (isSubMenuOpend)
            {
                CloseSubMenu(0, 0.3);
            }
            else
            {
                OpenSubMenu(0, 0.3);
            }
        }

        

        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            
        }

        private void MusicLibraryButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateSubPage("librarymusic");
        }

        private void VideoLibraryButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateSubPage("libraryvideo");
        }

        /// <summary>
        /// Shows the cached playing page; the Navigated handler then records its history tag but
        /// checks no side button.
        /// </summary>
        private void PlayingButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateSubPage("libraryplaying");
        }

        private void RadioLibraryButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateSubPage("libraryradio");
        }

        private void CategoryEditButton_Click(object sender, RoutedEventArgs e)
        {
            CategoryEditPage.ResetCategoryListView();
            NavigateSubPage("categoryeditvideo");
        }



        #endregion

    }
}
