/*
 * Hosts the settings screen: a frame that shows one of four sub-pages and a side menu whose column
 * width is animated between open and closed. The sub-pages are built once in the constructor and
 * reused. NavigateSubPage maps a name to one of them, and the frame's Navigated handler records
 * history and updates the side menu buttons. Opening and closing the menu share isSubMenuOpend and
 * a pair of storyboard fields, so each can stop the other's running animation. The open state is
 * written to IsOpenSubMenu, and Page_Loaded reads that flag to restore the menu without animation.
 */
using CyviMex.Common;
using CyviMex.UI.Pages.Others;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace CyviMex.UI.Pages.Settings
{
    /// <summary>
    /// Settings.xaml の相互作用ロジック
    /// </summary>
    public partial class Settings : Page
    {
        private MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

        /// <summary>
        /// These are created once and reused on every visit, so each sub-page keeps its state
        /// between visits; the Navigated handler compares them by reference.
        /// </summary>
        public GeneralSettings GeneralSettingPage;
        public VideoSettings VideoSettingsPage;
        public RadioSettings RadioSettingsPage;
        public ColorSettings ThemeColorSettingsPage;

        public Settings()
        {
            InitializeComponent();
            InitializePages();
            // The pages must exist before the first navigation, which is why InitializePages runs
            // before SetFrameContent.
            SetFrameContent();
        }

        /// <summary>
        /// サブページ初期化
        /// </summary>
        private void InitializePages()
        {
            GeneralSettingPage = new GeneralSettings();
            VideoSettingsPage = new VideoSettings();
            RadioSettingsPage = new RadioSettings();
            ThemeColorSettingsPage = new ColorSettings();
        }

        /// <summary>
        /// 設定フレームのコンテンツ設定
        /// </summary>
        private void SetFrameContent()
        {
            SettingContentFrame.Navigate(GeneralSettingPage);
        }

        /// <summary>
        /// サイドバーの情報更新
        /// </summary>
        private void ChangeSideMenuSelection(ToggleButton btn)
        {
            // All three toggles are cleared before the given one is checked, so exactly one of
            // them appears selected.
            GeneralSettingsButton.IsChecked = false;
            RadioSettingsButton.IsChecked = false;
            ThemeColorSettingsButton.IsChecked = false;

            btn.IsChecked = true;
        }

        /// <summary>
        ///  指定されたサブページへ遷移
        /// </summary>
        /// <param name="subPage"></param>
        public void NavigateSubPage(string subPage)
        {
            // The name is compared in lower case, so "RadioSettings" also opens the radio page;
            // any unknown name does nothing.
            switch (subPage.ToLower())
            {
                case "generalsettings":
                    SettingContentFrame.Navigate(GeneralSettingPage);
                    break;
                case "videosettings":
                    SettingContentFrame.Navigate(VideoSettingsPage);
                    break;
                case "radiosettings":
                    SettingContentFrame.Navigate(RadioSettingsPage);
                    break;
                case "themecolorsettings":
                    SettingContentFrame.Navigate(ThemeColorSettingsPage);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each open or close call replaces its field, so the field always holds the latest
        /// storyboard for the other method to stop.
        /// </summary>
        private Storyboard closeSubMenuStoryboard = new Storyboard();
        private Storyboard openSubMenuStoryboard = new Storyboard();

        /// <summary>
        /// Starts true and follows the requested state, not whether the animation has finished.
        /// </summary>
        private bool isSubMenuOpend = true;

        /// <summary>
        /// Stays true until the first Navigated event, which comes from the constructor's own
        /// navigation.
        /// </summary>
        private bool isInitializeFrameContent = true;

        #region サイドメニュー

        /// <summary>
        /// サブメニュー開く
        /// </summary>
        private void OpenSubMenu(double beginTime, double duration)
        {
            // From is read before the close storyboard is stopped, so an interrupted close resumes
            // from the width on screen. The menu opens to 200 and closes to 35.
            GridLengthAnimation openSubMenu = new GridLengthAnimation()
            {
                From = SideMenuColumn.Width,
                To = new GridLength(200),
                BeginTime = TimeSpan.FromSeconds(beginTime),
                Duration = TimeSpan.FromSeconds(duration)
            };

            openSubMenuStoryboard = new Storyboard();
            openSubMenuStoryboard.Children.Add(openSubMenu);

            Storyboard.SetTarget(openSubMenu, SideMenuColumn);
            Storyboard.SetTargetProperty(openSubMenu, new PropertyPath(ColumnDefinition.WidthProperty));

            // The ad host appears only after the column has finished widening, not during the
            // animation.
            openSubMenuStoryboard.Completed += (object sender, EventArgs e) =>
            {
                SwitchVisibilityAdWebBrowser(true);
            };

            // This does nothing when the menu is already open, so repeated calls do not restart
            // the animation.
            if (!isSubMenuOpend)
            {
                closeSubMenuStoryboard.Stop();
                openSubMenuStoryboard.Begin();
                isSubMenuOpend = true;

                // This records the state that Page_Loaded reads the next time the page loads.
                Properties.Settings.Default.IsOpenSubMenu = true;
            }
        }

        /// <summary>
        /// サブメニュー閉じる
        /// </summary>
        private void CloseSubMenu(double beginTime, double duration)
        {
            GridLengthAnimation closeSubMenu = new GridLengthAnimation()
            {
                From = SideMenuColumn.Width,
                To = new GridLength(35),
                BeginTime = TimeSpan.FromSeconds(beginTime),
                Duration = TimeSpan.FromSeconds(duration)
            };

            closeSubMenuStoryboard = new Storyboard();
            closeSubMenuStoryboard.Children.Add(closeSubMenu);

            Storyboard.SetTarget(closeSubMenu, SideMenuColumn);
            Storyboard.SetTargetProperty(closeSubMenu, new PropertyPath(ColumnDefinition.WidthProperty));

            closeSubMenuStoryboard.Completed += (object sender, EventArgs e) =>
            {
            };

            if (isSubMenuOpend)
            {
                // The ad host is hidden before the column starts shrinking, which is the reverse
                // order of opening.
                SwitchVisibilityAdWebBrowser(false);
                openSubMenuStoryboard.Stop();
                closeSubMenuStoryboard.Begin();
                isSubMenuOpend = false;

                Properties.Settings.Default.IsOpenSubMenu = false;
            }
        }

        private void SwitchVisibilityAdWebBrowser(bool visible)
        {
            if (visible)
            {
                FormsHost_AdWebBrowser_Settings.Visibility = Visibility.Visible;
            }
            else
            {
                FormsHost_AdWebBrowser_Settings.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region サイドボタンイベントハンドラ

        /// <summary>
        /// 設定フレームナビゲーション時に発生(メインページから画面変移した場合)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingContentFrame_Navigated(object sender, NavigationEventArgs e)
        {
            // サイドメニューの状態変更
            var currentContent = e.Content as Page;            
            // The first navigation is not recorded. Later ones record "settings." plus the page
            // Title, so a page titled "General" gives "settings.General".
            if (!isInitializeFrameContent)
            {
                mainWindow.GlobalMenu.AddPageHistory("settings." + currentContent.Title);
                mainWindow.GetPageShowing("settings." + currentContent.Title);
            }
            else
            {
                isInitializeFrameContent = false;
            }

            // These are reference checks against the stored pages; a page with no check here
            // leaves the side menu selection as it was.
            if (currentContent == GeneralSettingPage)
            {
                ChangeSideMenuSelection(GeneralSettingsButton);
            }
            if (currentContent == RadioSettingsPage)
            {
                ChangeSideMenuSelection(RadioSettingsButton);
            }
            if (currentContent == ThemeColorSettingsPage)
            {
                ChangeSideMenuSelection(ThemeColorSettingsButton);
            }
        }

        /// <summary>
        /// 一般設定ボタンクリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GeneralSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateSubPage("generalsettings");
        }

        /// <summary>
        /// ビデオ設定ボタンクリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateSubPage("videosettings");
        }

        /// <summary>
        /// RADIKO設定ボタンクリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateSubPage("radiosettings");
        }

        /// <summary>
        /// カラー設定ボタンクリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ThemeColorSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateSubPage("themecolorsettings");
        }

        /// <summary>
        /// サイドメニュー展開ボタンクリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SubMenuButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu toggles with a 0.3 second animation that starts at once.
            if (isSubMenuOpend)
            {
                CloseSubMenu(0, 0.3);
            }
            else
            {
                OpenSubMenu(0, 0.3);
            }
        }

        #endregion

        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        #region 設定ページ操作

        /// <summary>
        /// 設定画面初期表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // A duration of 0 applies the width at once. Because isSubMenuOpend starts true, a
            // saved true makes OpenSubMenu's guard skip, so the column keeps its XAML width. A
            // saved false runs the close, which hides the ad host and sets the width to 35.
            if (Properties.Settings.Default.IsOpenSubMenu)
            {
                OpenSubMenu(0, 0);
            }
            else
            {
                CloseSubMenu(0, 0);
            }
        }


        #endregion

    }
}
