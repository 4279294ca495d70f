#pragma warning disable 1591

namespace MakerWorldMonitor {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.TouchDown += new System.EventHandler<System.Windows.Input.TouchEventArgs>(this.Window_TouchDown);
            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Window_MouseLeftButtonDown);
            this.KeyDown += new System.Windows.Input.KeyEventHandler(this.Window_KeyDown);
            return;
            case 3:
            this.RootGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.WindowControlBar = ((System.Windows.Controls.Border)(target));
            
            #line 117 "..\..\MainWindow.xaml"
            this.WindowControlBar.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Chrome_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 5:
            this.RewardNotificationSettingsButton = ((System.Windows.Controls.Button)(target));
            
            #line 127 "..\..\MainWindow.xaml"
            this.RewardNotificationSettingsButton.Click += new System.Windows.RoutedEventHandler(this.RewardNotificationSettings_Click);
            
            #line default
            #line hidden
            return;
            case 6:
            this.TrayMinimizeButton = ((System.Windows.Controls.Button)(target));
            
            #line 138 "..\..\MainWindow.xaml"
            this.TrayMinimizeButton.Click += new System.Windows.RoutedEventHandler(this.TrayMinimizeButton_Click);
            
            #line default
            #line hidden
            return;
            case 7:
            this.FullscreenButton = ((System.Windows.Controls.Button)(target));
            
            #line 148 "..\..\MainWindow.xaml"
            this.FullscreenButton.Click += new System.Windows.RoutedEventHandler(this.FullscreenButton_Click);
            
            #line default
            #line hidden
            return;
            case 8:
            this.FullscreenGlyph = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 9:
            this.ExitApplicationButton = ((System.Windows.Controls.Button)(target));
            
            #line 159 "..\..\MainWindow.xaml"
            this.ExitApplicationButton.Click += new System.Windows.RoutedEventHandler(this.ExitApplicationButton_Click);
            
            #line default
            #line hidden
            return;
            case 10:
            this.DashboardBody = ((System.Windows.Controls.Grid)(target));
            return;
            case 11:
            this.MainScreen = ((System.Windows.Controls.Grid)(target));
            return;
            case 12:
            this.HeaderGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 13:
            this.CreatorAvatarFrame = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 14:
            this.CreatorAvatarBrush = ((System.Windows.Media.ImageBrush)(target));
            return;
            case 15:
            this.CreatorLevelBadge = ((System.Windows.Controls.Border)(target));
            return;
            case 16:
            this.CreatorLevelText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 17:
            this.CreatorNameText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 18:
            this.LogoutButton = ((System.Windows.Controls.Button)(target));
            
            #line 258 "..\..\MainWindow.xaml"
            this.LogoutButton.Click += new System.Windows.RoutedEventHandler(this.LogoutButton_Click);
            
            #line default
            #line hidden
            return;
            case 19:
            this.LogoutLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 20:
            this.ConnectionDot = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 21:
            this.CreatorDeskLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 22:
            this.ReconnectButton = ((System.Windows.Controls.Button)(target));
            
            #line 330 "..\..\MainWindow.xaml"
            this.ReconnectButton.Click += new System.Windows.RoutedEventHandler(this.ReconnectButton_Click);
            
            #line default
            #line hidden
            return;
            case 23:
            this.ReconnectActionLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 24:
            this.OfflineLastSyncLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 25:
            this.ClockText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 26:
            this.HeaderOptionsPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 27:
            this.NightModeToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            
            #line 359 "..\..\MainWindow.xaml"
            this.NightModeToggle.Click += new System.Windows.RoutedEventHandler(this.NightModeToggle_Click);
            
            #line default
            #line hidden
            
            #line 360 "..\..\MainWindow.xaml"
            this.NightModeToggle.MouseRightButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.NightModeAuto_Click);
            
            #line default
            #line hidden
            return;
            case 28:
            this.NightModeLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 29:
            this.NightModeTrack = ((System.Windows.Controls.Border)(target));
            return;
            case 30:
            this.NightModeKnob = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 31:
            this.ThemeButton = ((System.Windows.Controls.Button)(target));
            
            #line 419 "..\..\MainWindow.xaml"
            this.ThemeButton.Click += new System.Windows.RoutedEventHandler(this.ThemeButton_Click);
            
            #line default
            #line hidden
            return;
            case 32:
            this.ColorThemeLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 33:
            this.ThemeLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 34:
            this.ThemePopup = ((System.Windows.Controls.Primitives.Popup)(target));
            return;
            case 35:
            this.ThemePopupFrame = ((System.Windows.Controls.Border)(target));
            
            #line 450 "..\..\MainWindow.xaml"
            this.ThemePopupFrame.SizeChanged += new System.Windows.SizeChangedEventHandler(this.PickerFrame_SizeChanged);
            
            #line default
            #line hidden
            return;
            case 36:
            this.SelectColorThemeLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 37:
            
            #line 467 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ThemeOption_Click);
            
            #line default
            #line hidden
            return;
            case 38:
            
            #line 477 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ThemeOption_Click);
            
            #line default
            #line hidden
            return;
            case 39:
            
            #line 487 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ThemeOption_Click);
            
            #line default
            #line hidden
            return;
            case 40:
            
            #line 497 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ThemeOption_Click);
            
            #line default
            #line hidden
            return;
            case 41:
            
            #line 507 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ThemeOption_Click);
            
            #line default
            #line hidden
            return;
            case 42:
            
            #line 517 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ThemeOption_Click);
            
            #line default
            #line hidden
            return;
            case 43:
            
            #line 527 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ThemeOption_Click);
            
            #line default
            #line hidden
            return;
            case 44:
            
            #line 537 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ThemeOption_Click);
            
            #line default
            #line hidden
            return;
            case 45:
            
            #line 547 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ThemeOption_Click);
            
            #line default
            #line hidden
            return;
            case 46:
            
            #line 557 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ThemeOption_Click);
            
            #line default
            #line hidden
            return;
            case 47:
            
            #line 567 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ThemeOption_Click);
            
            #line default
            #line hidden
            return;
            case 48:
            
            #line 577 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ThemeOption_Click);
            
            #line default
            #line hidden
            return;
            case 49:
            
            #line 587 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ThemeOption_Click);
            
            #line default
            #line hidden
            return;
            case 50:
            this.LanguageButton = ((System.Windows.Controls.Button)(target));
            
            #line 697 "..\..\MainWindow.xaml"
            this.LanguageButton.Click += new System.Windows.RoutedEventHandler(this.LanguageButton_Click);
            
            #line default
            #line hidden
            return;
            case 51:
            this.LanguageLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 52:
            this.LanguagePopup = ((System.Windows.Controls.Primitives.Popup)(target));
            return;
            case 53:
            this.LanguagePopupFrame = ((System.Windows.Controls.Border)(target));
            
            #line 721 "..\..\MainWindow.xaml"
            this.LanguagePopupFrame.SizeChanged += new System.Windows.SizeChangedEventHandler(this.PickerFrame_SizeChanged);
            
            #line default
            #line hidden
            return;
            case 54:
            
            #line 744 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 55:
            
            #line 751 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 56:
            
            #line 758 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 57:
            
            #line 765 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 58:
            
            #line 772 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 59:
            
            #line 779 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 60:
            
            #line 786 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 61:
            
            #line 793 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 62:
            
            #line 800 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 63:
            
            #line 807 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 64:
            
            #line 814 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 65:
            
            #line 821 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 66:
            
            #line 828 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 67:
            
            #line 835 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 68:
            
            #line 842 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 69:
            
            #line 849 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 70:
            
            #line 856 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 71:
            
            #line 863 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 72:
            
            #line 870 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 73:
            
            #line 877 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 74:
            
            #line 884 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 75:
            
            #line 891 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 76:
            
            #line 898 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.LanguageOption_Click);
            
            #line default
            #line hidden
            return;
            case 77:
            this.SystemStatusBadge = ((System.Windows.Controls.Border)(target));
            return;
            case 78:
            this.SystemStatusDot = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 79:
            this.SystemLiveLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 80:
            this.DashboardMetricsScroll = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 81:
            this.HeroPetRow = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 82:
            this.MakerWorldPointsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 83:
            this.PointsText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 84:
            this.HeroRingHost = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 85:
            this.LiveTodayLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 86:
            this.HeroGainText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 87:
            this.PetTrack = ((System.Windows.Controls.Canvas)(target));
            return;
            case 88:
            this.PetImage = ((System.Windows.Controls.Image)(target));
            
            #line 949 "..\..\MainWindow.xaml"
            this.PetImage.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.PetImage_MouseLeftButtonDown);
            
            #line default
            #line hidden
            
            #line 950 "..\..\MainWindow.xaml"
            this.PetImage.TouchDown += new System.EventHandler<System.Windows.Input.TouchEventArgs>(this.PetImage_TouchDown);
            
            #line default
            #line hidden
            return;
            case 89:
            this.DownloadsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 90:
            this.DownloadsText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 91:
            this.ReachLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 92:
            this.PrintsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 93:
            this.PrintsText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 94:
            this.MakesLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 95:
            this.BoostsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 96:
            this.BoostsText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 97:
            this.SupportLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 98:
            this.LikesLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 99:
            this.LikesText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 100:
            this.FollowersLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 101:
            this.FollowersText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 102:
            this.ExclusiveCashLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 103:
            this.CashStatusBadge = ((System.Windows.Controls.Border)(target));
            return;
            case 104:
            this.CashStatusDot = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 105:
            this.CashLiveLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 106:
            this.ExclusiveCashText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 107:
            this.CashValueLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 108:
            this.ExclusivePointsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 109:
            this.ExclusivePointsText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 110:
            this.CashRateLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 111:
            this.DashboardFooter = ((System.Windows.Controls.Grid)(target));
            return;
            case 112:
            this.StatusText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 113:
            this.NavigationLivePanel = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 114:
            
            #line 1239 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NavigationFooter_Click);
            
            #line default
            #line hidden
            return;
            case 115:
            this.NextLiveLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 116:
            
            #line 1274 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NavigationFooter_Click);
            
            #line default
            #line hidden
            return;
            case 117:
            this.NextLiveActionLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 118:
            this.ExitLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 119:
            this.PointToast = ((System.Windows.Controls.Border)(target));
            return;
            case 120:
            this.PointToastScale = ((System.Windows.Media.ScaleTransform)(target));
            return;
            case 121:
            this.PointToastKindText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 122:
            this.PointToastDetailText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 123:
            this.PointToastText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 124:
            this.DailyScreen = ((System.Windows.Controls.Grid)(target));
            return;
            case 125:
            this.DailyTitleLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 126:
            this.DailySubtitleLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 127:
            this.TimeZoneSettingsButton = ((System.Windows.Controls.Button)(target));
            
            #line 1407 "..\..\MainWindow.xaml"
            this.TimeZoneSettingsButton.Click += new System.Windows.RoutedEventHandler(this.TimeZoneSettings_Click);
            
            #line default
            #line hidden
            return;
            case 128:
            this.DailyScreenBodyScroll = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 129:
            this.TodayEarnedLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 130:
            this.HeroTodayText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 131:
            this.TodayDateText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 132:
            this.YesterdayEarnedLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 133:
            this.LastDayText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 134:
            this.YesterdayDateText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 135:
            this.DayStartLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 136:
            this.SnapshotText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 137:
            this.CurrentBalanceLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 138:
            this.CurrentPointsText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 139:
            this.Average7Label = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 140:
            this.Analytics7Text = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 141:
            this.Average30Label = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 142:
            this.Analytics30Text = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 143:
            this.BestDayLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 144:
            this.AnalyticsBestText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 145:
            this.BestDayDateText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 146:
            this.NavigationDailyPanel = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 147:
            
            #line 1623 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NavigationFooter_Click);
            
            #line default
            #line hidden
            return;
            case 148:
            this.NextDailyLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 149:
            
            #line 1631 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NavigationFooter_Click);
            
            #line default
            #line hidden
            return;
            case 150:
            this.NextDailyActionLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 151:
            this.ModelsScreen = ((System.Windows.Controls.Grid)(target));
            return;
            case 152:
            this.ModelsHeadingGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 153:
            this.ModelsHeadingTitle = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 154:
            this.ModelsTitleLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 155:
            this.ModelsSubtitleLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 156:
            this.ModelsHeadingTabs = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 157:
            this.PointsTabButton = ((System.Windows.Controls.Button)(target));
            
            #line 1689 "..\..\MainWindow.xaml"
            this.PointsTabButton.Click += new System.Windows.RoutedEventHandler(this.PointsTab_Click);
            
            #line default
            #line hidden
            return;
            case 158:
            this.PointsTabBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 159:
            this.PointsTabLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 160:
            this.RewardsHistoryButton = ((System.Windows.Controls.Button)(target));
            
            #line 1719 "..\..\MainWindow.xaml"
            this.RewardsHistoryButton.Click += new System.Windows.RoutedEventHandler(this.RewardsHistoryButton_Click);
            
            #line default
            #line hidden
            return;
            case 161:
            this.RewardsTabBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 162:
            this.RewardsHistoryButtonLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 163:
            this.BoostsTabButton = ((System.Windows.Controls.Button)(target));
            
            #line 1749 "..\..\MainWindow.xaml"
            this.BoostsTabButton.Click += new System.Windows.RoutedEventHandler(this.BoostsTab_Click);
            
            #line default
            #line hidden
            return;
            case 164:
            this.BoostsTabBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 165:
            this.BoostsTabLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 166:
            this.ExpensesTabButton = ((System.Windows.Controls.Button)(target));
            
            #line 1779 "..\..\MainWindow.xaml"
            this.ExpensesTabButton.Click += new System.Windows.RoutedEventHandler(this.ExpensesTab_Click);
            
            #line default
            #line hidden
            return;
            case 167:
            this.ExpensesTabBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 168:
            this.ExpensesTabLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 169:
            this.ByPointsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 170:
            this.ModelsScreenBodyScroll = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 171:
            this.BoostSummaryHeightRow = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 172:
            this.PointsTabSurface = ((System.Windows.Controls.Grid)(target));
            return;
            case 173:
            this.ModelsPointsHeader = ((System.Windows.Controls.Grid)(target));
            return;
            case 174:
            this.ModelLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 175:
            this.AppearancesLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 176:
            this.PointsColumnLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 177:
            this.TopModelsList = ((System.Windows.Controls.ListBox)(target));
            
            #line 1912 "..\..\MainWindow.xaml"
            this.TopModelsList.ManipulationBoundaryFeedback += new System.EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>(this.List_ManipulationBoundaryFeedback);
            
            #line default
            #line hidden
            return;
            case 178:
            this.RewardsTabSurface = ((System.Windows.Controls.Grid)(target));
            return;
            case 179:
            this.ModelsRewardsHeader = ((System.Windows.Controls.Grid)(target));
            return;
            case 180:
            this.RewardsTimeHeaderLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 181:
            this.RewardsModelHeaderLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 182:
            this.RewardsPointsHeaderLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 183:
            this.TodayRewardsTabList = ((System.Windows.Controls.ListBox)(target));
            
            #line 1989 "..\..\MainWindow.xaml"
            this.TodayRewardsTabList.ManipulationBoundaryFeedback += new System.EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>(this.List_ManipulationBoundaryFeedback);
            
            #line default
            #line hidden
            return;
            case 184:
            this.BoostsTabSurface = ((System.Windows.Controls.Grid)(target));
            return;
            case 185:
            this.ModelsBoostsHeader = ((System.Windows.Controls.Grid)(target));
            return;
            case 186:
            this.BoostTimeLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 187:
            this.BoostModelLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 188:
            this.BoostPointsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 189:
            this.TodayBoostsList = ((System.Windows.Controls.ListBox)(target));
            
            #line 2067 "..\..\MainWindow.xaml"
            this.TodayBoostsList.ManipulationBoundaryFeedback += new System.EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>(this.List_ManipulationBoundaryFeedback);
            
            #line default
            #line hidden
            return;
            case 190:
            this.ExpensesTabSurface = ((System.Windows.Controls.Grid)(target));
            return;
            case 191:
            this.ModelsExpensesHeader = ((System.Windows.Controls.Grid)(target));
            return;
            case 192:
            this.ExpensesTimeHeaderLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 193:
            this.ExpensesDetailsHeaderLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 194:
            this.ExpensesPointsHeaderLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 195:
            this.ExpensesList = ((System.Windows.Controls.ListBox)(target));
            
            #line 2139 "..\..\MainWindow.xaml"
            this.ExpensesList.ManipulationBoundaryFeedback += new System.EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>(this.List_ManipulationBoundaryFeedback);
            
            #line default
            #line hidden
            return;
            case 196:
            this.PointsSummarySurface = ((System.Windows.Controls.Grid)(target));
            return;
            case 197:
            this.RewardSummaryCards = ((System.Windows.Controls.Grid)(target));
            return;
            case 198:
            this.TodayRewardCountLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 199:
            this.TodayRewardCountText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 200:
            this.TodayRewardCountSubtitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 201:
            this.TodayRewardPointsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 202:
            this.TodayRewardPointsText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 203:
            this.TodayRewardPointsSubtitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 204:
            this.ExpensesSummaryCards = ((System.Windows.Controls.Grid)(target));
            return;
            case 205:
            this.TotalExpenseCountLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 206:
            this.TotalExpenseCountText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 207:
            this.TotalExpenseCountSubtitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 208:
            this.TotalExpensePointsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 209:
            this.TotalExpensePointsText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 210:
            this.TotalExpensePointsSubtitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 211:
            this.BoostSummaryCards = ((System.Windows.Controls.Grid)(target));
            return;
            case 212:
            this.TodayBoostCountLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 213:
            this.TodayBoostCountText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 214:
            this.TodayBoostCountSubtitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 215:
            this.TodayBoostPointsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 216:
            this.TodayBoostPointsText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 217:
            this.TodayBoostPointsSubtitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 218:
            this.TransactionsStatusBadge = ((System.Windows.Controls.Border)(target));
            return;
            case 219:
            this.TransactionsStatusDot = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 220:
            this.TransactionsLiveLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 221:
            this.TransactionsStatusText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 222:
            this.NavigationModelsPanel = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 223:
            
            #line 2960 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NavigationFooter_Click);
            
            #line default
            #line hidden
            return;
            case 224:
            this.NextModelsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 225:
            
            #line 2998 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NavigationFooter_Click);
            
            #line default
            #line hidden
            return;
            case 226:
            this.NextModelsActionLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 227:
            this.AnalyticsScreen = ((System.Windows.Controls.Grid)(target));
            return;
            case 228:
            this.AnalyticsTitleLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 229:
            this.AnalyticsSubtitleLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 230:
            this.AnalyticsScreenBodyScroll = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 231:
            this.AnalyticsPrintsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 232:
            this.AnalyticsPrints = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 233:
            this.AnalyticsPrintsAvg = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 234:
            this.AnalyticsDownloadsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 235:
            this.AnalyticsDownloads = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 236:
            this.AnalyticsDownloadsAvg = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 237:
            this.AnalyticsFollowersLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 238:
            this.AnalyticsFollowers = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 239:
            this.AnalyticsFollowersAvg = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 240:
            this.AnalyticsViewsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 241:
            this.AnalyticsViews = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 242:
            this.AnalyticsViewsAvg = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 243:
            this.AnalyticsDateHeader = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 244:
            this.AnalyticsPrintsHeader = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 245:
            this.AnalyticsDownloadsHeader = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 246:
            this.AnalyticsFollowersHeader = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 247:
            this.AnalyticsViewsHeader = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 248:
            this.AnalyticsDailyRows = ((System.Windows.Controls.Grid)(target));
            return;
            case 249:
            this.AnalyticsStatusText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 250:
            this.NavigationAnalyticsPanel = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 251:
            
            #line 3351 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NavigationFooter_Click);
            
            #line default
            #line hidden
            return;
            case 252:
            this.NextAnalyticsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 253:

            #line 3385 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(NavigationFooter_Click);

            #line default
            #line hidden
            return;
            case 254:
            this.NextAnalyticsActionLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 255:
            this.GoalScreen = ((System.Windows.Controls.Grid)(target));
            return;
            case 256:
            this.GoalTitleLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 257:
            this.GoalSubtitleDynamic = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 258:
            this.GoalContentScroll = ((System.Windows.Controls.ScrollViewer)(target));
            
            #line 3548 "..\..\MainWindow.xaml"
            this.GoalContentScroll.SizeChanged += new System.Windows.SizeChangedEventHandler(this.GoalContentScroll_SizeChanged);
            
            #line default
            #line hidden
            return;
            case 259:
            this.GoalDashboardGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 260:
            this.GoalSummaryCard = ((System.Windows.Controls.Border)(target));
            return;
            case 261:
            this.GoalEditToggleButton = ((System.Windows.Controls.Button)(target));
            
            #line 3581 "..\..\MainWindow.xaml"
            this.GoalEditToggleButton.Click += new System.Windows.RoutedEventHandler(this.GoalEditToggle_Click);
            
            #line default
            #line hidden
            return;
            case 262:
            this.GoalEditToggleLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 263:
            this.GoalTargetPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 264:
            this.TargetLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 265:
            this.GoalTargetText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 266:
            this.PointsTargetLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 267:
            this.NoGoalHintText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 268:
            this.GoalCurrentPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 269:
            this.GoalCurrentLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 270:
            this.GoalCurrentText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 271:
            this.RemainingLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 272:
            this.GoalRemainingText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 273:
            this.GoalProgressPanel = ((System.Windows.Controls.Grid)(target));
            return;
            case 274:
            this.GoalProgressTrack = ((System.Windows.Controls.Grid)(target));
            
            #line 3652 "..\..\MainWindow.xaml"
            this.GoalProgressTrack.SizeChanged += new System.Windows.SizeChangedEventHandler(this.GoalProgressTrack_SizeChanged);
            
            #line default
            #line hidden
            return;
            case 275:
            this.GoalProgressBar = ((System.Windows.Controls.Border)(target));
            return;
            case 276:
            this.GoalPercentText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 277:
            this.GoalEtaText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 278:
            this.GoalEditorPanel = ((System.Windows.Controls.Border)(target));
            return;
            case 279:
            this.GoalEditorLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 280:
            this.GoalClearButton = ((System.Windows.Controls.Button)(target));
            
            #line 3670 "..\..\MainWindow.xaml"
            this.GoalClearButton.Click += new System.Windows.RoutedEventHandler(this.GoalClearButton_Click);
            
            #line default
            #line hidden
            return;
            case 281:
            this.GoalClearLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 282:
            this.GoalTargetEditor = ((System.Windows.Controls.TextBox)(target));
            
            #line 3685 "..\..\MainWindow.xaml"
            this.GoalTargetEditor.KeyDown += new System.Windows.Input.KeyEventHandler(this.GoalTargetEditor_KeyDown);
            
            #line default
            #line hidden
            
            #line 3686 "..\..\MainWindow.xaml"
            this.GoalTargetEditor.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.GoalTargetEditor_TextChanged);
            
            #line default
            #line hidden
            return;
            case 283:
            this.GoalInlineSaveButton = ((System.Windows.Controls.Button)(target));
            
            #line 3695 "..\..\MainWindow.xaml"
            this.GoalInlineSaveButton.Click += new System.Windows.RoutedEventHandler(this.GoalInlineSave_Click);
            
            #line default
            #line hidden
            return;
            case 284:
            this.GoalSaveLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 285:
            
            #line 3712 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.GoalPresetButton_Click);
            
            #line default
            #line hidden
            return;
            case 286:
            
            #line 3719 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.GoalPresetButton_Click);
            
            #line default
            #line hidden
            return;
            case 287:
            
            #line 3726 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.GoalPresetButton_Click);
            
            #line default
            #line hidden
            return;
            case 288:
            
            #line 3733 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.GoalPresetButton_Click);
            
            #line default
            #line hidden
            return;
            case 289:
            
            #line 3740 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.GoalPresetButton_Click);
            
            #line default
            #line hidden
            return;
            case 290:
            this.GoalEditorError = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 291:
            this.GoalEditorCancelButton = ((System.Windows.Controls.Button)(target));
            
            #line 3750 "..\..\MainWindow.xaml"
            this.GoalEditorCancelButton.Click += new System.Windows.RoutedEventHandler(this.GoalEditorCancel_Click);
            
            #line default
            #line hidden
            return;
            case 292:
            this.GoalEditorCancelLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 293:
            this.GoalWalletCard = ((System.Windows.Controls.Border)(target));
            return;
            case 294:
            this.GiftWalletTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 295:
            this.GiftWalletSubtitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 296:
            this.GiftWalletDisclaimer = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 297:
            this.GiftWalletValueLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 298:
            this.GiftWalletEuroTotal = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 299:
            this.GiftWalletUsedText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 300:
            this.Gift200CountText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 301:
            this.Gift200CostText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 302:
            this.Gift40CountText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 303:
            this.Gift40CostText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 304:
            this.GiftWalletNextText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 305:
            this.GiftWalletProgressCaption = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 306:
            this.GiftWalletProgressPercent = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 307:
            this.GiftWalletProgressTrack = ((System.Windows.Controls.Grid)(target));
            
            #line 3793 "..\..\MainWindow.xaml"
            this.GiftWalletProgressTrack.SizeChanged += new System.Windows.SizeChangedEventHandler(this.GiftWalletProgressTrack_SizeChanged);
            
            #line default
            #line hidden
            return;
            case 308:
            this.GiftWalletNextProgressBar = ((System.Windows.Controls.Border)(target));
            return;
            case 309:
            this.GiftWalletNext200Text = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 310:
            this.GiftWalletProgress200Caption = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 311:
            this.GiftWallet200ProgressPercent = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 312:
            this.GiftWallet200ProgressTrack = ((System.Windows.Controls.Grid)(target));
            
            #line 3883 "..\..\MainWindow.xaml"
            this.GiftWallet200ProgressTrack.SizeChanged += new System.Windows.SizeChangedEventHandler(this.GiftWalletProgressTrack_SizeChanged);
            
            #line default
            #line hidden
            return;
            case 313:
            this.GiftWalletNext200ProgressBar = ((System.Windows.Controls.Border)(target));
            return;
            case 314:
            this.GiftWalletLeftText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 315:
            this.NavigationGoalPanel = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 316:
            
            #line 4017 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NavigationFooter_Click);
            
            #line default
            #line hidden
            return;
            case 317:
            this.NextGoalLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 318:
            
            #line 4051 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.NavigationFooter_Click);
            
            #line default
            #line hidden
            return;
            case 319:
            this.NextGoalActionLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 320:
            this.MilestoneOverlay = ((System.Windows.Controls.Border)(target));
            return;
            case 321:
            this.MilestoneValueText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 322:
            this.MilestoneLabelText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 323:
            this.InitialScanPanel = ((System.Windows.Controls.Border)(target));
            
            #line 4155 "..\..\MainWindow.xaml"
            this.InitialScanPanel.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.InitialScanPanel_MouseLeftButtonDown);
            
            #line default
            #line hidden
            return;
            case 324:
            this.InitialScanHeading = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 325:
            this.InitialScanStatus = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 326:
            this.InitialScanExitButton = ((System.Windows.Controls.Button)(target));
            
            #line 4193 "..\..\MainWindow.xaml"
            this.InitialScanExitButton.Click += new System.Windows.RoutedEventHandler(this.InitialScanExitButton_Click);

            #line default
            #line hidden
            return;
            case 327:
            this.InitialScanExitLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 328:
            this.InitialScanFill = ((System.Windows.Controls.Border)(target));
            return;
            case 329:
            this.InitialScanDetail = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 330:
            this.InitialScanPercent = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 331:
            this.InitialScanWarning = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 332:
            this.NightDimOverlay = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 333:
            this.StartupSplash = ((System.Windows.Controls.Grid)(target));
            return;
            case 334:
            this.SplashAmbientGlow = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 335:
            this.SplashOrbitRotation = ((System.Windows.Media.RotateTransform)(target));
            return;
            case 336:
            this.SplashLogoScale = ((System.Windows.Media.ScaleTransform)(target));
            return;
            case 337:
            this.SplashStatusText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 338:
            this.SplashPercentText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 339:
            this.SplashProgressBar = ((System.Windows.Controls.Border)(target));
            return;
            case 340:
            this.SplashActivityText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 341:
            this.AuditOverlay = ((System.Windows.Controls.Grid)(target));
            return;
            case 342:
            this.AuditDialogFrame = ((System.Windows.Controls.Border)(target));
            return;
            case 343:
            this.AuditDialogLayout = ((System.Windows.Controls.Grid)(target));
            return;
            case 344:
            this.AuditChromeTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 345:
            this.AuditCloseButton = ((System.Windows.Controls.Button)(target));
            
            #line 4484 "..\..\MainWindow.xaml"
            this.AuditCloseButton.Click += new System.Windows.RoutedEventHandler(this.AuditClose_Click);
            
            #line default
            #line hidden
            return;
            case 346:
            this.AuditContentScroll = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 347:
            this.AuditDialogTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 348:
            this.AuditDialogSubtitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 349:
            this.AuditAccountLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 350:
            this.AuditAccountValue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 351:
            this.AuditStatusLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 352:
            this.AuditStatusValue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 353:
            this.AuditPagesLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 354:
            this.AuditPagesValue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 355:
            this.AuditOnlinePagesValue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 356:
            this.AuditRowsLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 357:
            this.AuditRowsValue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 358:
            this.AuditLastScanLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 359:
            this.AuditLastScanValue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 360:
            this.AuditLiveLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 361:
            this.AuditLiveValue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 362:
            this.AuditHashLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 363:
            this.AuditHashValue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 364:
            this.AuditNoteValue = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 365:
            
            #line 4588 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.AuditReconcile_Click);
            
            #line default
            #line hidden
            return;
            case 366:
            this.AuditRescanLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 367:
            
            #line 4601 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.AuditExport_Click);
            
            #line default
            #line hidden
            return;
            case 368:
            this.AuditExportLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 369:
            
            #line 4614 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.AuditImport_Click);
            
            #line default
            #line hidden
            return;
            case 370:
            this.AuditImportLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 371:
            
            #line 4627 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.AuditCopy_Click);
            
            #line default
            #line hidden
            return;
            case 372:
            this.AuditCopyLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 373:
            
            #line 4640 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.AuditClose_Click);
            
            #line default
            #line hidden
            return;
            case 374:
            this.AuditCloseLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 375:
            this.AuthBrowserSurface = ((System.Windows.Controls.Grid)(target));
            return;
            case 376:
            this.PrivacyOverlay = ((System.Windows.Controls.Grid)(target));
            return;
            case 377:
            this.PrivacyTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 378:
            this.PrivacySubtitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 379:
            this.PrivacyScroll = ((System.Windows.Controls.ScrollViewer)(target));
            
            #line 4695 "..\..\MainWindow.xaml"
            this.PrivacyScroll.ScrollChanged += new System.Windows.Controls.ScrollChangedEventHandler(this.PrivacyScroll_Changed);
            
            #line default
            #line hidden
            return;
            case 380:
            this.PrivacyBody = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 381:
            this.PrivacyScrollHint = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 382:
            this.PrivacyContinueButton = ((System.Windows.Controls.Button)(target));
            
            #line 4715 "..\..\MainWindow.xaml"
            this.PrivacyContinueButton.Click += new System.Windows.RoutedEventHandler(this.PrivacyContinue_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
