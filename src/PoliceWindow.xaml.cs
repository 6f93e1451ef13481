/*
 * Shows the party's scores in a draggable overlay window and fades it out after a delay. One
 * shared instance is reached through Default. refreshParty writes one line per member into two
 * rich text boxes, colours each by score band and shows the mean, then Redraw reapplies the
 * overlay settings and restarts the hide timer. The timer fires on a pool thread and hands its
 * work to the UI thread. Closing the window saves its position and disposes the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Timers;

using Machina;
using Machina.FFXIV;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LogsPolice
{
    /// <summary>
    /// Interaction logic for PoliceWindow.xaml
    /// </summary>
    public partial class PoliceWindow : System.Windows.Window
    {
        private static PoliceWindow instance = null;
        /// <summary>
        /// Created on first access; the window belongs to the thread that first reads Default.
        /// </summary>
        public static PoliceWindow Default => instance ?? (instance = new PoliceWindow());

        /// <summary>
        /// Its period comes from OverlayHideTime in seconds; for example, 5 gives 5000 ms before
        /// the first hide step.
        /// </summary>
        public System.Timers.Timer timer_hide;

        public PoliceWindow()
        {
            this.InitializeComponent();
            // The boxes are enabled only while refreshParty rewrites them and are disabled again
            // afterwards.
            this.TextBox_PartyMember_Name.IsEnabled = false;
            this.TextBox_PartyMember_Score.IsEnabled = false;
            this.Top = (double)Properties.Settings.Default.OverlayTop;
            this.Left = (double)Properties.Settings.Default.OverlayLeft;
            this.timer_hide = new System.Timers.Timer((double)(1000 * Properties.Settings.Default.OverlayHideTime));
            this.timer_hide.Elapsed += this.OnTimerHide;
            // Once started, the timer keeps firing until OnTimerHide or Redraw stops it.
            this.timer_hide.AutoReset = true;
            if(Properties.Settings.Default.OverlayAutoHide == true)
                this.timer_hide.Start();
        }

        public void refreshParty(JsonParty jparty)
        {
            TextBox_PartyMember_Name.IsEnabled = true;
            TextBox_PartyMember_Score.IsEnabled = true;
            float party_score = 0.0F;
            TextBox_PartyMember_Name.Document.Blocks.Clear();
            TextBox_PartyMember_Score.Document.Blocks.Clear();
            foreach (var jm in jparty.party)
            {
                party_score += jm.score;
                loadPartyMember(jm.name, jm.score);
            }
            // Math.Max keeps an empty party from dividing by zero, so an empty party shows a mean
            // of 0; scores of 80 and 90 give 85.
            party_score /= Math.Max(jparty.party.Count, 1);

            // The format pads to at least two integer digits, so 7.5 shows as "07.5" and 100 as
            // "100.0".
            string party_score_str = string.Format("{0:00.0}", party_score);

            LabelPartyScore.Content = party_score_str;
            LabelPartyScore.Foreground = new SolidColorBrush(this.getScoreColor(party_score));
            TextBox_PartyMember_Name.IsEnabled = false;
            TextBox_PartyMember_Score.IsEnabled = false;
            // Redraw restores full opacity and the configured size after an earlier fade, so a new
            // party always appears at full size.
            this.Redraw();

        }

        private void loadPartyMember(string name, float score)
        {
            var paragraph1 = new Paragraph();
            var paragraph2 = new Paragraph();

            paragraph1.Inlines.Add(name);
            paragraph2.Inlines.Add(string.Format("{0:0.0}", score));
            TextBox_PartyMember_Name.Document.Blocks.Add(paragraph1);
            TextBox_PartyMember_Score.Document.Blocks.Add(paragraph2);

            paragraph1.Foreground = new SolidColorBrush(this.getScoreColor(score));
            paragraph2.Foreground = new SolidColorBrush(this.getScoreColor(score));
        }

        /// <summary>
        /// Picks a colour by lower bound: below 30, 30 to 60, 60 to 80, 80 to 95, 95 to 99.9, and
        /// 99.9 to 100.1. Anything from 100.1 up gets the same grey as the lowest band; for
        /// example, 85 gives DarkOrchid and 100 gives Gold.
        /// </summary>
        public Color getScoreColor(float score)
        {
            Color color;
            if (score < 30)
                color = Colors.DarkGray;
            else if (score < 60)
                color = Colors.Lime;
            else if (score < 80)
                color = Colors.RoyalBlue;
            else if (score < 95)
                color = Colors.DarkOrchid;
            else if (score < 99.9)
                color = Colors.DarkOrange;
            else if (score < 100.1)
                color = Colors.Gold;
            else
                color = Colors.DarkGray;
            return color;
        }

        private void PoliceWindow1_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, so it is called only while the
            // button is pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void PoliceWindow1_Closed(object sender, EventArgs e)
        {
            // The settings store the position as decimal, hence the casts.
            Properties.Settings.Default.OverlayTop = (decimal)this.Top;
            Properties.Settings.Default.OverlayLeft = (decimal)this.Left;
            Properties.Settings.Default.Save();
            this.timer_hide.Stop();
            this.timer_hide.Dispose();
        }

        public void Redraw()
        {
            this.Opacity = 1.0;
            this.Width = (double)Properties.Settings.Default.OverlayWidth;
            this.Height = (double)Properties.Settings.Default.OverlayHeight;
            MyGrid.Background.Opacity = Properties.Settings.Default.OverlayOpacity;
            // The party score label uses twice the font size of the other text.
            LabelPartyScore.FontSize = (double)Properties.Settings.Default.OverlayFontSize * 2;
            Label1.FontSize = (double)Properties.Settings.Default.OverlayFontSize;
            TextBox_PartyMember_Name.FontSize = (double)Properties.Settings.Default.OverlayFontSize;
            TextBox_PartyMember_Score.FontSize = (double)Properties.Settings.Default.OverlayFontSize;
            if(Properties.Settings.Default.OverlayAutoHide == true)
            {
                // The interval is reset here because OnTimerHide shortens it during the fade;
                // otherwise the next hide would begin at the short step interval.
                this.timer_hide.Interval = (double)(1000 * Properties.Settings.Default.OverlayHideTime);
                this.timer_hide.Start();
            }
            else
            {
                this.timer_hide.Stop();
            }
        }

        /// <summary>
        /// Each animated step takes 20 from the height and 0.1 from the opacity, and shortens the
        /// interval to a hundredth of the full delay, for example 50 ms for a 5 s delay. From a
        /// height of 200, nine steps bring it to 20, and the next tick sets opacity to 0 and stops
        /// the timer. With animation off, the first tick hides the window at once.
        /// </summary>
        public void OnTimerHide(Object obj, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the window is changed through its
            // dispatcher, and Invoke holds the timer thread until that work is done.
            PoliceWindow.Default.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    if (PoliceWindow.Default.Height > 20 && Properties.Settings.Default.OverlayAnimation == true)
                    {
                        PoliceWindow.Default.Height -= 20;
                        PoliceWindow.Default.Opacity -= 0.1;
                        this.timer_hide.Interval = (double)(10 * Properties.Settings.Default.OverlayHideTime);
                        this.timer_hide.Start();
                    }
                    else
                    {
                        PoliceWindow.Default.Opacity = 0;
                        PoliceWindow.Default.timer_hide.Stop();
                    }
                }
                catch(System.Exception)
                {
                }
            }));
        }       
    }
}
