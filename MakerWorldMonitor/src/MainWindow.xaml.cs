/*
 * Turns MakerWorld analytics JSON into one cached entry per UTC day and shows the latest seven
 * days as a grid with totals and averages. It also fills the gift-card wallet panel and runs an
 * inline point-goal editor. Analytics data moves through ApplyDailyAnalytics into the shared
 * analyticsDays dictionary, then through SaveDailyAnalyticsCache and RefreshSevenDayAnalytics,
 * with every UI change made on the dispatcher thread. The goal editor uses two flags:
 * syncingGoalEditor stops code-driven text changes from marking the editor dirty, and
 * goalEditorDirty records user edits until TryPersistGoal saves them or they are discarded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
namespace MakerWorldMonitor;

public partial class MainWindow:Window
{
/// <summary>
/// Accepts two JSON shapes: a single-day envelope holding a requestedDay string and a payload, or
/// any document that contains per-day arrays. Either way, entries replace earlier ones for the same
/// date in analyticsDays.
/// </summary>
void ApplyDailyAnalytics(string json)
{if(shutdownRequested)return;
// BeginInvoke is asynchronous, so a call from a background thread returns before anything is
// stored; the queued call runs the same checks again on the UI thread.
if(!Dispatcher.CheckAccess()){Dispatcher.BeginInvoke(() => ApplyDailyAnalytics(json));return;}
        
        try
        {
            // Without an identified account, or while an identity conflict is pending, nothing is
            // cached, so the data can't land in another account's file.
            if(accountDataFile==null||IdentityConflictPending){App.Log("ANALYTICS: account not identified yet; refusing to cache unowned analytics");return;}
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // The single-day path needs an object root and a requestedDay that matches exactly the
            // invariant yyyy-MM-dd pattern. Any other format falls through to the array scan
            // below.
            if(root.ValueKind==JsonValueKind.Object
                && root.TryGetProperty("requestedDay",out var requestedDay)
                && requestedDay.ValueKind==JsonValueKind.String
                && DateTime.TryParseExact(requestedDay.GetString(),"yyyy-MM-dd",System.Globalization.CultureInfo.InvariantCulture,System.Globalization.DateTimeStyles.None,out var requestedDayValue)
                && root.TryGetProperty("payload",out var payload)){
                var day=requestedDayValue.Date;
                // Days later than today's UTC date are dropped silently.
                if(day>DateTime.UtcNow.Date)return;
                // Uses the first summary found depth-first that passes HasAnyMetric. A metric
                // field that is absent or not numeric is stored as 0.
                if(TryFindSummary(payload,0,out var sum)&&HasAnyMetric(sum)){analyticsDays[day]=new DailyEntry{Date=requestedDayValue.Date,Prints=ReadNumber(sum,"print","prints"),Downloads=ReadNumber(sum,"download","downloads"),Followers=ReadNumber(sum,"follower","followers"),Views=ReadNumber(sum,"view","views")};SaveDailyAnalyticsCache();App.Log($"ANALYTICS {requestedDayValue:yyyy-MM-dd}: saved prints={analyticsDays[requestedDayValue.Date].Prints}, downloads={analyticsDays[requestedDayValue.Date].Downloads}, followers={analyticsDays[requestedDayValue.Date].Followers}, views={analyticsDays[requestedDayValue.Date].Views}");RefreshSevenDayAnalytics();}
                else App.Log($"ANALYTICS {requestedDayValue:yyyy-MM-dd}: summary with daily metrics not found; payload kind={payload.ValueKind}");
                // Returns even when no summary was found, so a single-day envelope is never also
                // scanned for daily arrays.
                return;
            }
            int added=0,candidateArrays=0;
            foreach(var arr in FindDailyArrays(root,0))
            {candidateArrays++;foreach(var item in arr.EnumerateArray())
                {if(item.ValueKind!=JsonValueKind.Object)continue;if(!DateTime.TryParse(ReadString(item,"intervalVal","date","day","time","statDate","stat_date"),System.Globalization.CultureInfo.InvariantCulture,System.Globalization.DateTimeStyles.AdjustToUniversal|System.Globalization.DateTimeStyles.AssumeUniversal,out var d))continue;var utcDay=d.Date;if(utcDay>DateTime.UtcNow.Date)continue;if(!HasAnyMetric(item))continue;
                    // A later item with the same date overwrites an earlier one, so added counts
                    // writes rather than distinct days.
                    analyticsDays[d.Date]=new DailyEntry{Date=d.Date,Prints=ReadNumber(item,"print","prints"),Downloads=ReadNumber(item,"download","downloads"),Followers=ReadNumber(item,"follower","followers"),Views=ReadNumber(item,"view","views")};
                    added++;}}
            // When nothing usable was found, only the top-level field names are logged; the cache
            // and the grid are left untouched.
            if(added==0){App.Log($"ANALYTICS: no usable completed GMT days; candidate arrays={candidateArrays}; top-level fields={string.Join(",",root.ValueKind==JsonValueKind.Object?root.EnumerateObject().Select(x=>x.Name):Array.Empty<string>())}");return;}
            SaveDailyAnalyticsCache(); App.Log("ANALYTICS: stored "+added+" GMT days."); RefreshSevenDayAnalytics();
        }catch(Exception ex){App.Log("ANALYTICS parse: "+ex);}
}

/// <summary>
/// Writes to a .tmp file and then moves it over the cache, so the cache file is replaced in one
/// step. Only the entry values are serialized. Exceptions propagate; inside ApplyDailyAnalytics its
/// catch block logs them.
/// </summary>
void SaveDailyAnalyticsCache(){Directory.CreateDirectory(Path.GetDirectoryName(AnalyticsCacheFile)!);var tmp=AnalyticsCacheFile+".tmp";File.WriteAllText(tmp,JsonSerializer.Serialize(analyticsDays.Values.ToList()));File.Move(tmp,AnalyticsCacheFile,true);}
/// <summary>
/// Searches depth-first in property and element order. An object's own summary property is checked
/// before its children, and anything deeper than 20 levels counts as not found.
/// </summary>
static bool TryFindSummary(JsonElement node,int depth,out JsonElement summary)
{summary=default;if(depth>20)return false;if(node.ValueKind==JsonValueKind.Object){if(node.TryGetProperty("summary",out var s)&&s.ValueKind==JsonValueKind.Object&&HasAnyMetric(s)){summary=s;return true;}foreach(var p in node.EnumerateObject())if(p.Value.ValueKind is JsonValueKind.Object or JsonValueKind.Array&&TryFindSummary(p.Value,depth+1,out summary))return true;}else if(node.ValueKind==JsonValueKind.Array)foreach(var item in node.EnumerateArray())if(item.ValueKind is JsonValueKind.Object or JsonValueKind.Array&&TryFindSummary(item,depth+1,out summary))return true;return false;}
/// <summary>
/// The same completeness check gates both the summary search and each daily item.
/// </summary>
static bool HasAnyMetric(JsonElement obj)=>DailyMetricValidation.IsComplete(obj);
/// <summary>
/// Lazily yields arrays held under dateList, dailyData or dayList, matched case-insensitively. A
/// matched array is not searched further, and nesting deeper than 24 levels is ignored.
/// </summary>
static IEnumerable<JsonElement>FindDailyArrays(JsonElement node,int depth)
{if(depth>24)yield break;
        if(node.ValueKind==JsonValueKind.Object)
        {foreach(var p in node.EnumerateObject())
        {var v=p.Value;if(v.ValueKind==JsonValueKind.Array&&(p.Name.Equals("dateList",StringComparison.OrdinalIgnoreCase)||p.Name.Equals("dailyData",StringComparison.OrdinalIgnoreCase)||p.Name.Equals("dayList",StringComparison.OrdinalIgnoreCase))){yield return p.Value;continue;}if(p.Value.ValueKind is JsonValueKind.Object or JsonValueKind.Array)foreach(var item in FindDailyArrays(p.Value,depth+1))yield return item;}
        }
        else if(node.ValueKind==JsonValueKind.Array)
        {foreach(var item in node.EnumerateArray())if(item.ValueKind is JsonValueKind.Object or JsonValueKind.Array)foreach(var nested in FindDailyArrays(item,depth+1))yield return nested;}
}
/// <summary>
/// Returns the raw text of the first property present, even a number's. It returns an empty string
/// when none is present, which makes the caller's date parse fail and skips the item.
/// </summary>
static string ReadString(JsonElement obj,params string[] names){foreach(var n in names)if(obj.TryGetProperty(n,out var v))return v.ToString();return "";}
/// <summary>
/// A property that is present but not numeric doesn't stop the search. For example, print holding
/// the string "5" and prints holding 7 yields 7. Returns 0 when no name matches.
/// </summary>
static double ReadNumber(JsonElement obj,params string[] names){foreach(var n in names)if(obj.TryGetProperty(n,out var v)&&v.ValueKind==JsonValueKind.Number&&v.TryGetDouble(out var d))return d;return 0;}
/// <summary>
/// Acts only when the UTC target end date has changed since the last call, then tells hiddenEngine
/// (if set) and redraws the window from target minus six days to target.
/// </summary>
void RefreshAnalyticsWindowIfNeeded()
{var target=AnalyticsUtcWindow.EndDate(DateTime.UtcNow);if(target==lastDisplayedAnalyticsTargetEnd)return;lastDisplayedAnalyticsTargetEnd=target;hiddenEngine?.NotifyAnalyticsClockChanged();App.Log($"ANALYTICS: UTC target window now {target.AddDays(-6):yyyy-MM-dd}..{target:yyyy-MM-dd}");RefreshSevenDayAnalytics();}
void RefreshSevenDayAnalytics()
{
        if(!Dispatcher.CheckAccess()){Dispatcher.BeginInvoke(RefreshSevenDayAnalytics);return;}
        // Before the grid element exists there is nothing to draw into.
        if(AnalyticsDailyRows==null)return;
        var end=AnalyticsUtcWindow.EndDate(DateTime.UtcNow);
        var windowDays=Enumerable.Range(0,7).Select(i=>end.AddDays(-i)).ToArray();
        // If the current window lacks a day but the window ending one day earlier is fully cached,
        // the display shifts back one day. For example, with the end day missing and the seven
        // days before it present, those seven are shown. It never shifts more than one day.
        if(!windowDays.All(analyticsDays.ContainsKey)
            && Enumerable.Range(0,7).Select(i=>end.AddDays(-i-1)).All(analyticsDays.ContainsKey))
            end=end.AddDays(-1);
        var days=Enumerable.Range(0,7).Select(i=>end.AddDays(-i)).ToArray();
        // Totals and averages use only the days actually cached, so a partial window still gives
        // per-day figures.
        var available=days.Where(analyticsDays.ContainsKey).Select(d=>analyticsDays[d]).ToArray();

        // The grid is rebuilt from scratch on every call: a 1.5-star date column, then four equal
        // metric columns.
        AnalyticsDailyRows.Children.Clear();AnalyticsDailyRows.RowDefinitions.Clear();AnalyticsDailyRows.ColumnDefinitions.Clear();
        AnalyticsDailyRows.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1.5,GridUnitType.Star)});
        for(int c=0;c<4;c++)AnalyticsDailyRows.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});
        for(int r=0;r<7;r++)
        {
            AnalyticsDailyRows.RowDefinitions.Add(new RowDefinition{Height=new GridLength(1,GridUnitType.Star)});
            // Missing days show a dash in each metric. Followers carry an explicit sign, so a loss
            // of three shows as -3 and a gain as +3.
            var date=days[r];bool has=analyticsDays.TryGetValue(date,out var row);var vals=new[]{date.ToString("d",DateCulture()),has?row.Prints.ToString("N0",DateCulture()):"—",has?row.Downloads.ToString("N0",DateCulture()):"—",has?row.Followers.ToString("+#,0;-#,0;0",DateCulture()):"—",has?row.Views.ToString("N0",DateCulture()):"—"};
            // FindResource throws if AccentBrush can't be found.
            for(int c=0;c<vals.Length;c++){var tb=new TextBlock{Text=vals[c],FontSize=17,FontWeight=FontWeights.SemiBold,Foreground=c==0?(System.Windows.Media.Brush)FindResource("AccentBrush"):System.Windows.Media.Brushes.White,VerticalAlignment=VerticalAlignment.Center};Grid.SetRow(tb,r);Grid.SetColumn(tb,c);AnalyticsDailyRows.Children.Add(tb);}
        }
        UpdateAnalyticsSummary(AnalyticsPrints,AnalyticsPrintsAvg,available.Sum(d=>d.Prints),available.Length);
        UpdateAnalyticsSummary(AnalyticsDownloads,AnalyticsDownloadsAvg,available.Sum(d=>d.Downloads),available.Length);
        UpdateAnalyticsSummary(AnalyticsFollowers,AnalyticsFollowersAvg,available.Sum(d=>d.Followers),available.Length);
        UpdateAnalyticsSummary(AnalyticsViews,AnalyticsViewsAvg,available.Sum(d=>d.Views),available.Length);
        var latestMakerWorldDay=AnalyticsUtcWindow.EndDate(DateTime.UtcNow);
        // True only when the fallback above moved the window back a day.
        var awaitingLatestDay=end<latestMakerWorldDay;
        AnalyticsStatusText.Text=available.Length==7?(awaitingLatestDay?L("7/7 complete GMT days • awaiting MakerWorld's latest day","7/7 vollständige GMT-Tage • warte auf neuesten MakerWorld-Tag","7/7 pełnych dni GMT • oczekiwanie na najnowszy dzień MakerWorld"):L("7/7 complete GMT days • synced from MakerWorld","7/7 vollständige GMT-Tage • mit MakerWorld synchronisiert","7/7 pełnych dni GMT • zsynchronizowano z MakerWorld")):F("Synced {0}/7 complete GMT days • awaiting missing daily data",available.Length);
}
/// <summary>
/// A count of zero shows dashes and avoids dividing by zero. For example, a sum of 10 over 4 days
/// gives a total of 10 and 2.5 per day.
/// </summary>
void UpdateAnalyticsSummary(TextBlock total,TextBlock average,double value,int count){total.Text=count==0?"—":value.ToString("N0",DateCulture());average.Text=count==0?L("Waiting for MakerWorld data","Warte auf MakerWorld-Daten","Oczekiwanie na dane MakerWorld"):string.Format(DateCulture(),L("{0}-day total / {1} per day","{0}-Tage-Summe / {1} pro Tag","Suma z {0} dni / {1} dziennie"),count,(value/count).ToString("#,0.##",DateCulture()));}

/// <summary>
/// Edits made while syncingGoalEditor is set, or before the window has loaded, don't count as user
/// changes.
/// </summary>
void GoalTargetEditor_TextChanged(object sender,TextChangedEventArgs e)
{if(!syncingGoalEditor&&IsLoaded)goalEditorDirty=true;}
/// <summary>
/// Re-applies every localized label on each call, then fills in the values; it is rerun when the
/// language or the track width changes.
/// </summary>
void UpdateGiftCardWallet()
{
        // Skips the update until these named elements exist.
        if(GiftWalletEuroTotal==null||GoalTargetEditor==null)return;
        GiftWalletTitle.Text=GiftCardText(GiftCardWalletLocale.GiftWalletTitle);GiftWalletSubtitle.Text=GiftCardText(GiftCardWalletLocale.GiftWalletSubtitle);GiftWalletDisclaimer.Text=GiftCardText(GiftCardWalletLocale.GiftDisclaimer);GoalEditorLabel.Text=GiftCardText(GiftCardWalletLocale.GoalEditorTitle);GoalSaveLabel.Text=GiftCardText(GiftCardWalletLocale.GoalEditorSave);GiftWalletValueLabel.Text=GiftCardText(GiftCardWalletLocale.GiftEarnedValue);GiftWalletProgressCaption.Text=GiftCardText(GiftCardWalletLocale.GiftNext40Caption);GoalClearLabel.Text=GoalLocale.Text(language,GoalLocale.Clear);if(GoalEditToggleLabel!=null)GoalEditToggleLabel.Text=GoalEditLocale.Text(language);if(GoalEditorCancelLabel!=null)GoalEditorCancelLabel.Text=GoalLocale.Text(language,GoalLocale.Cancel);GiftWalletProgress200Caption.Text=GoalLocale.Text(language,GoalLocale.ProgressToNext200Caption);
        // Without a verified balance, every value shows a dash and both bars are set to zero
        // width.
        if(!HasVerifiedBalance)
        {
            // No balance reported yet: show placeholders rather than an implied zero.
            Gift200CountText.Text = "— × €200";
            Gift40CountText.Text = "— × €40";
            GiftWalletEuroTotal.Text = "—";
            GiftWalletUsedText.Text = "—";
            GiftWalletLeftText.Text = "—";
            GiftWalletNextText.Text = "—";
            GiftWalletProgressPercent.Text = "—";
            GiftWalletNext200Text.Text = "—";
            GiftWallet200ProgressPercent.Text = "—";
            GiftWalletNextProgressBar.Width = 0;
            GiftWalletNext200ProgressBar.Width = 0;
        }
        else
        {
        var estimate=GiftCardWallet.Calculate(points);
        Gift200CountText.Text=SummaryPoints(estimate.Cards200)+" × €200";Gift40CountText.Text=SummaryPoints(estimate.Cards40)+" × €40";
        // The P1 format multiplies by 100, so a percent is divided by 100 first; 37.5 becomes
        // 0.375 and prints as 37.5 %. Bar width is the track's ActualWidth times that fraction,
        // kept at zero or above.
        GiftWalletEuroTotal.Text=ObdazoLocale.Money(language,(double)estimate.TotalEuro,"EUR",0);GiftWalletUsedText.Text=SummaryPoints(estimate.PointsUsed)+" "+GiftCardText(GiftCardWalletLocale.GiftEuroCaption);GiftWalletLeftText.Text=SummaryPoints(estimate.PointsLeft)+" "+GiftCardText(GiftCardWalletLocale.GiftLeftCaption);GiftWalletNextText.Text=SummaryPoints(estimate.PointsToNext40)+" "+GiftCardText(GiftCardWalletLocale.GiftNextCaption);GiftWalletProgressPercent.Text=(estimate.Next40ProgressPercent/100d).ToString("P1",DateCulture());GiftWalletNext200Text.Text=SummaryPoints(estimate.PointsToNext200)+" "+GoalLocale.Text(language,GoalLocale.PointsToNext200Suffix);GiftWallet200ProgressPercent.Text=(estimate.Next200ProgressPercent/100d).ToString("P1",DateCulture());var track=GiftWalletProgressTrack.ActualWidth;GiftWalletNextProgressBar.Width=Math.Max(0,track*estimate.Next40ProgressPercent/100d);GiftWalletNext200ProgressBar.Width=Math.Max(0,GiftWallet200ProgressTrack.ActualWidth*estimate.Next200ProgressPercent/100d);
        }
        // The cost texts are written in both branches, so they appear even without a balance.
        Gift200CostText.Text=2620.ToString("N0",DateCulture())+" "+GiftCardText(GiftCardWalletLocale.GiftPointsCost);Gift40CostText.Text=524.ToString("N0",DateCulture())+" "+GiftCardText(GiftCardWalletLocale.GiftPointsCost);
}
        private void GiftWalletProgressTrack_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Bar widths depend on the track's ActualWidth, so a width change redraws the wallet.
            if(e.WidthChanged && GiftWalletEuroTotal != null) UpdateGiftCardWallet();
        }

/// <summary>
/// Opening first reloads the editor text from the active goal, dropping unsaved edits, and then
/// shows the panel with all text selected. Closing also discards unsaved edits.
/// </summary>
void GoalEditToggle_Click(object sender,RoutedEventArgs e)
{e.Handled=true;if(goalEditorExpanded)CloseGoalEditor(true);else{ForceGoalEditorFromAccount();goalEditorExpanded=true;GoalEditorPanel.Visibility=Visibility.Visible;GoalTargetEditor.Focus();GoalTargetEditor.SelectAll();}}
void GoalEditorCancel_Click(object sender,RoutedEventArgs e){e.Handled=true;CloseGoalEditor(true);}
/// <summary>
/// TryPersistGoal passes false after a save so the text it just synced stays as is.
/// </summary>
void CloseGoalEditor(bool discardUnsaved)
{if(discardUnsaved)ForceGoalEditorFromAccount();goalEditorExpanded=false;if(GoalEditorPanel!=null)GoalEditorPanel.Visibility=Visibility.Collapsed;}
        private void GoalContentScroll_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateGoalDashboardLayout();
        }

        private void UpdateGoalDashboardLayout()
        {
            if(GoalDashboardGrid == null || GoalSummaryCard == null || GoalWalletCard == null)
                return;

            // The panels stack below 1100 wide. A viewport that hasn't been measured yet reports 0
            // and counts as side by side.
            bool stacked = GoalContentScroll.ViewportWidth > 0 && GoalContentScroll.ViewportWidth < 1100;
            // The layout is touched only when the stacked state actually changes.
            if(stacked == goalPanelsStacked)
                return;

            goalPanelsStacked = stacked;
            // When stacked, both cards span three columns in rows 0 and 1. Side by side, the
            // summary card sits in column 0 and the wallet card in column 2, both in row 0.
            Grid.SetColumnSpan(GoalSummaryCard, stacked ? 3 : 1);
            Grid.SetColumn(GoalSummaryCard, 0);
            Grid.SetRow(GoalSummaryCard, 0);
            Grid.SetRow(GoalWalletCard, stacked ? 1 : 0);
            Grid.SetColumn(GoalWalletCard, stacked ? 0 : 2);
            Grid.SetColumnSpan(GoalWalletCard, stacked ? 3 : 1);
            GoalSummaryCard.Margin = stacked ? new Thickness(0,0,0,14) : new Thickness(0);
        }
        /// <summary>
        /// Width is the track width times points divided by goal, clamped between 0 and 1; without
        /// a verified balance, points count as zero. For example, 500 points toward a 2000 goal on
        /// a 400-wide track gives 100.
        /// </summary>
        void GoalProgressTrack_SizeChanged(object sender,SizeChangedEventArgs e){if(!e.WidthChanged||GoalProgressBar==null)return;if(ActiveGoal is int g&&g>0&&GoalProgressTrack.ActualWidth>0)GoalProgressBar.Width=GoalProgressTrack.ActualWidth*Math.Clamp((double)Math.Max(0m,HasVerifiedBalance?points:0m)/g,0,1);}
void GoalPresetButton_Click(object sender,RoutedEventArgs e)
{e.Handled=true;if(sender is Button b&&int.TryParse(b.Tag?.ToString(),System.Globalization.NumberStyles.None,System.Globalization.CultureInfo.InvariantCulture,out var target)&&target>0){GoalTargetEditor.Text=target.ToString(System.Globalization.CultureInfo.InvariantCulture);goalEditorDirty=true;GoalEditorError.Text="";}}
void GoalTargetEditor_KeyDown(object sender,System.Windows.Input.KeyEventArgs e){if(e.Key==System.Windows.Input.Key.Enter){ApplyInlineGoal();e.Handled=true;}}
void GoalInlineSave_Click(object sender,RoutedEventArgs e){e.Handled=true;ApplyInlineGoal();}
void ResetGoalEditorForAccount()
{goalEditorDirty=false;goalEditorExpanded=false;if(GoalEditorPanel!=null)GoalEditorPanel.Visibility=Visibility.Collapsed;syncingGoalEditor=true;try{if(GoalTargetEditor!=null)GoalTargetEditor.Text="";if(GoalEditorError!=null)GoalEditorError.Text="";}finally{syncingGoalEditor=false;}}
void ForceGoalEditorFromAccount()
{syncingGoalEditor=true;goalEditorDirty=false;try{if(GoalTargetEditor!=null)GoalTargetEditor.Text=ActiveGoal?.ToString(System.Globalization.CultureInfo.InvariantCulture)??"";}finally{syncingGoalEditor=false;}if(GoalEditorError!=null)GoalEditorError.Text="";goalEditorExpanded=false;if(GoalEditorPanel!=null)GoalEditorPanel.Visibility=Visibility.Collapsed;}
bool TryPersistGoal(int? requestedGoal,string action)
{
    // The previous values are captured so a failed save can put them back.
    var previous=state.PointGoal; var previousInitialized=state.GoalPreferenceInitialized;
    var changed=state;changed.PointGoal=requestedGoal;changed.GoalPreferenceInitialized=true;
    if(!SaveState(null))
    {
        // The values are restored only when state still refers to the same object that was
        // changed, which SaveState may not leave true. The dirty flag stays set so the user's
        // entry is kept.
        if(ReferenceEquals(state,changed))
        {state.PointGoal=previous;state.GoalPreferenceInitialized=previousInitialized;}
        goalEditorDirty=true;GoalEditorError.Text=GoalLocale.Text(language,GoalLocale.GoalSaveFailed);UpdateGoal();RefreshAnalytics();App.Log($"GOAL: {action} not saved; durable state restored or unchanged.");return false;
    }
    // After a successful save the editor text is synced to the saved goal without raising the
    // dirty flag.
    goalEditorDirty=false;GoalEditorError.Text="";syncingGoalEditor=true;try{GoalTargetEditor.Text=requestedGoal?.ToString(System.Globalization.CultureInfo.InvariantCulture)??"";}finally{syncingGoalEditor=false;}
    UpdateGoal();RefreshAnalytics();App.Log($"GOAL: {action} saved for active account.");CloseGoalEditor(false);return true;
}
void GoalClearButton_Click(object sender,RoutedEventArgs e)
{
    // Does nothing unless a goal above zero is set and the user confirms in the dialog.
    e.Handled=true;if(ActiveGoal is not > 0)return;if(!ThemedDialog.Ask(this,GoalLocale.Text(language,GoalLocale.Clear),GoalLocale.Text(language,GoalLocale.AskClear),GoalLocale.Text(language,GoalLocale.AskClearDetail),GoalLocale.Text(language,GoalLocale.ConfirmClear),GoalLocale.Text(language,GoalLocale.Cancel)))return;TryPersistGoal(null,"cleared");
}
void ApplyInlineGoal()
{
    // Removes ordinary, no-break and narrow no-break spaces, so "2 500" is read as 2500.
    // NumberStyles.None still rejects commas, dots and signs, so "2,500" is rejected.
    var text=GoalTargetEditor.Text.Trim().Replace(" ","").Replace("\u00A0","").Replace("\u202F","");
    // Zero or unparsable input shows an error and leaves the stored goal unchanged.
    if(!int.TryParse(text,System.Globalization.NumberStyles.None,System.Globalization.CultureInfo.InvariantCulture,out var target)||target<=0){GoalEditorError.Text=GiftCardWalletLocale.Text(language,GiftCardWalletLocale.GoalInvalid);return;}
    TryPersistGoal(target,"set");
}
string F(string key,params object[] args)=>string.Format(DateCulture(),L(key,"",""),args);
/// <summary>
/// DateTime.MinValue is shown as a dash instead of a date.
/// </summary>
string FormatUtcAudit(DateTime value)=>value==DateTime.MinValue?"—":value.ToString("G",DateCulture())+" UTC";
}
