/*
 * Hosts a side menu and a content frame that switches between three sub-pages, each built once in
 * the constructor and reused on every navigation. Menu buttons call NavigateSubPage. The frame's
 * Navigated event then checks the matching toggle button and, for every navigation after the
 * first, records the page in the main window's history. The side column is widened or narrowed by
 * storyboards that animate its width, and isSubMenuOpend and the IsOpenSubMenu setting track which
 * state was last chosen. Page_Loaded applies that saved setting with zero duration, so the column
 * starts in the remembered state.
 */
using CyviMex.Common;
using CyviMex.DB;
using CyviMex.UI.Pages.Library;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace CyviMex.UI.Pages.Infomation
{
    /// <summary>
    /// Infomation.xaml の相互作用ロジック
    /// </summary>
    public partial class Infomation : Page
    {
        /// <summary>
        /// Single instances of the sub-pages, created by InitializePages before the first
        /// navigation and compared by reference in InfomationContentFrame_Navigated to pick the
        /// toggle button.
        /// </summary>
        public List ListPage;
        public Howto HowtoPage;
        public News NewsPage;

        /// <summary>
        /// Read once when the page is constructed; it is null if the application's main window is
        /// not a MainWindow.
        /// </summary>
        private MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
        /// <summary>
        /// Each open or close call replaces its storyboard with a fresh one, so these fields hold
        /// the most recently built animation of that kind.
        /// </summary>
        private Storyboard closeSubMenuStoryboard = new Storyboard();
        private Storyboard openSubMenuStoryboard = new Storyboard();
        /// <summary>
        /// Starts true, so on load a saved open state leaves the column at its XAML width, and only
        /// a saved closed state runs an animation.
        /// </summary>
        private bool isSubMenuOpend = true;
        /// <summary>
        /// Stays set until the first Navigated event, which follows the navigation the constructor
        /// starts, so opening this page does not itself add a history entry.
        /// </summary>
        private bool isInitializeFrameContent = true;

        public Infomation()
        {
            InitializeComponent();

            InitializePages();
            SetFrameContent();
        }

        private void InitializePages()
        {
            ListPage = new List();
            HowtoPage = new Howto();
            NewsPage = new News();
        }

        private void SetFrameContent()
        {
            NavigateSubPage("list");
        }

        /// <summary>
        /// Maps a fixed lowercase key to its cached page. The match is case-sensitive, and any
        /// other key leaves the frame where it is. Because the same instance is reused, a page
        /// keeps its state between visits.
        /// </summary>
        public void NavigateSubPage(string subPage)
        {
            switch (subPage)
            {
                case "list":
                    InfomationContentFrame.Navigate(ListPage);
                    break;
                case "howto":
                    InfomationContentFrame.Navigate(HowtoPage);
                    break;
                case "news":
                    InfomationContentFrame.Navigate(NewsPage);
                    break;
            }
        }

        /// <summary>
        /// Clears all three toggle buttons before checking the given one, so exactly one stays
        /// checked whichever page the frame ends on.
        /// </summary>
        private void ChangeSideMenuSelection(System.Windows.Controls.Primitives.ToggleButton btn)
        {
            NotificationListButton.IsChecked = false;
            HowToButton.IsChecked = false;
            NewsButton.IsChecked = false;

            btn.IsChecked = true;
        }

        /// <summary>
        /// Builds an animation from the current column width to 180 that shows the ad browser when
        /// it finishes. The animation only starts if the menu is closed, and the close animation is
        /// stopped first so the two do not both drive the width. With duration 0 the column jumps
        /// to 180 at once.
        /// </summary>
        private void OpenSubMenu(double beginTime, double duration)
        {
            GridLengthAnimation gla = new GridLengthAnimation()
            {
                From = SideMenuColumn.Width,
                To = new GridLength(180),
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

                isSubMenuOpend = true;
                Properties.Settings.Default.IsOpenSubMenu = true;
            }
        }
        /// <summary>
        /// Mirrors OpenSubMenu with a target of 35, but collapses the ad browser before the shrink
        /// starts rather than after it ends.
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
        /// Collapsed, unlike Hidden, also removes the element from layout, so it takes no space
        /// while it is not shown.
        /// </summary>
        private void SwitchVisibilityAdWebBrowser(bool visible)
        {
            if (visible)
            {
                FormsHost_AdWebBrowser_Infomation.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                FormsHost_AdWebBrowser_Infomation.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Expects the sender to be a Border whose Tag holds a NotificationItem, and passes that
        /// item's action type and value to the main window.
        /// </summary>
        private void ItemBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var ni = (NotificationItem)((Border)sender).Tag;
            mainWindow.NotificationAct(ni.acttype, ni.actvalue);
        }

        private void NotificationListButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateSubPage("list");
        }

        private void HowToButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateSubPage("howto");
        }

        private void NewsButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateSubPage("news");
        }

        /// <summary>
        /// Toggles the side menu with a 0.3-second animation, picking the direction from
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

        /// <summary>
        /// Runs after every frame navigation. For a page titled X, every navigation after the first
        /// records the tag "infomation.X" in the global menu history and reports it to the main
        /// window. The toggle buttons are then synced by comparing the new content against the
        /// cached page instances.
        /// </summary>
        private void InfomationContentFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            var page = e.Content as Page;

            if (isInitializeFrameContent)
            {
                isInitializeFrameContent = false;
            }
            else
            {
                string tag = "infomation." + page.Title;
                mainWindow.GlobalMenu.AddPageHistory(tag);
                mainWindow.GetPageShowing(tag);
            }

            if (page == ListPage) ChangeSideMenuSelection(NotificationListButton);
            if (page == HowtoPage) ChangeSideMenuSelection(HowToButton);
            if (page == NewsPage) ChangeSideMenuSelection(NewsButton);            
        }

        /// <summary>
        /// Restores the remembered menu state instantly. Example: with IsOpenSubMenu false,
        /// CloseSubMenu(0, 0) finds isSubMenuOpend true, hides the ad browser and sets the width to
        /// 35 at once. With it true, OpenSubMenu sees the menu already open and does nothing.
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
        }

    }
}
