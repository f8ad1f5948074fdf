/*
 * Main window for entering a note and watching the clock and the next upcoming note. A one-second
 * timer asks ReadandPlay for a due note and shows it in Window3. A 500 ms timer waits for the
 * ScaningBD thread, which offers to delete past rows and finds NextActualDate. After any change to
 * the data, the code resets NextActualDate to MaxValue, starts a new scan thread and restarts the
 * 500 ms timer, in that order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Data.SqlClient;
using System.Data;
using System.ComponentModel;
using System.Runtime.InteropServices;


namespace Remember_v
{
    public partial class Window1 : Window
    {
        /// <summary>
        /// Earliest future note found by ScaningBD. MaxValue means none found yet, and MinValue
        /// means the table was empty. It is static because the static ScaningBD writes it from
        /// another thread.
        /// </summary>
        private static DateTime NextActualDate = DateTime.MaxValue;
        private Trey tr = null;
        /// <summary>
        /// Started only if rows exist. Later scans make a new Thread, because a Thread cannot be
        /// started twice.
        /// </summary>
        private Thread scan = new Thread(new ThreadStart(ScaningBD));
        private System.Windows.Forms.Timer tmrForUpdate = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer tmrForRememberFind = new System.Windows.Forms.Timer();
        private Window2 wnd2 = null;
        private Window3 wnd3 = null;
        public Window1()
        {
            this.InitializeComponent();
            this.Closing += new CancelEventHandler(Window1_Closing);

            // Polls every 500 ms until the scan thread finds a next event, then stops itself.
            tmrForUpdate.Interval = 500;
            tmrForUpdate.Tick += new EventHandler(tmrForUpdate_Tick);
            // Each second ReadandPlay takes the rows that fell due since its previous call.
            tmrForRememberFind.Interval = 1000;
            // Ticks arrive through the UI thread's message loop, so attaching the handler after
            // Start still comes before the first tick.
            tmrForRememberFind.Start();
            tmrForRememberFind.Tick += new EventHandler(tmrForRememberFind_Tick);

            date1.Text = DateTime.Now.Day + "." + DateTime.Now.Month + "." + DateTime.Now.Year;
            time1.Text = DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second;
            date2.Text = "Empty";
            time2.Text = "Empty";

            // With no rows the scan is skipped, and date2/time2 keep "Empty".
            if (OperateMyDB.CountRow > 0)
            {
                scan.Start();
                tmrForUpdate.Start();
            }
        }
        
        private void tmrForRememberFind_Tick(Object sender, EventArgs e)
        {
            // ReadandPlay has already deleted the returned row, so the next note has to be
            // searched for again.
            string str = OperateMyDB.ReadandPlay;
            if(str != string.Empty)
            {
                wnd3 = new Window3(str);
                wnd3.Owner = this;
                wnd3.Show();

                // ScaningBD only ever lowers NextActualDate. Without this reset, the note that
                // just fired would stay as the minimum.
                NextActualDate = DateTime.MaxValue;
                scan = new Thread(new ThreadStart(ScaningBD));
                scan.Start();
                tmrForUpdate.Start();

                date1.Text = DateTime.Now.Day + "." + DateTime.Now.Month + "." + DateTime.Now.Year;
            }

            // Leaves time1 alone while the user is editing it, so typed input isn't overwritten
            // every second.
            if (!time1.IsFocused)
                time1.Text = DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second;
        }

        private void tmrForUpdate_Tick(Object sender, EventArgs e)
        {
            // Shows a result only after the thread has ended. While it runs, when the table is
            // empty (MinValue) or when no row is in the future (MaxValue), both boxes show "Empty".
            if (!scan.IsAlive && NextActualDate != DateTime.MinValue && NextActualDate != DateTime.MaxValue)
            {
                date2.Text = NextActualDate.Date.ToShortDateString();
                time2.Text = NextActualDate.TimeOfDay.ToString();
                tmrForUpdate.Stop();
            }
            else
            {
                date2.Text = "Empty";
                time2.Text = "Empty";
            }
        }

        /// <summary>
        /// Runs on the scan thread. The first pass gathers the NumberIDs of rows already past and
        /// asks before deleting them. The second pass keeps the smallest future time. For example,
        /// at 12:00 with rows at 11:00, 13:00 and 12:30, the 11:00 row is offered for deletion and
        /// NextActualDate becomes 12:30. A CountRow of 0 or -1 sets MinValue.
        /// </summary>
        public static void ScaningBD()
        {
            System.Collections.ArrayList arr = new System.Collections.ArrayList();
            System.Data.DataTable data = OperateMyDB.GetData;
            for (int i = 0; i < data.Rows.Count; i++)
            {
                DateTime dt = (DateTime)data.Rows[i]["DateITime"];
                if (dt < DateTime.Now)
                    arr.Add(data.Rows[i]["NumberID"]);
            }
            if (arr.Count > 0)
                if (MessageBox.Show("In DB finding old records, delete?", "Info", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    foreach (object o in arr)
                        OperateMyDB.DeleteRowNumber((int)o);
                    MessageBox.Show("Records delete successful", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            if (OperateMyDB.CountRow > 0)
            {
                data = OperateMyDB.GetData;
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    DateTime dt = (DateTime)data.Rows[i]["DateITime"];
                    if (NextActualDate > dt && dt > DateTime.Now)
                        NextActualDate = dt;
                }
            }
            else
                NextActualDate = DateTime.MinValue;
        }

        /// <summary>
        /// Disposing the tray object removes its icon before the application shuts down.
        /// </summary>
        private void Window1_Closing(Object sender, CancelEventArgs e)
        {
            tr.Dispose();
            Application.Current.Shutdown();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            tr.Dispose();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Builds the note time from the date of date1 and the time of time1, dropping the other
        /// parts. A bad parse shows an error and refills both fields. The rescan that follows runs
        /// whether or not the insert succeeded.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            DateTime dt1;
            DateTime dt2;
            DateTime dt_rem;
            try
            {
                dt1 = DateTime.Parse(date1.Text);
                dt2 = DateTime.Parse(time1.Text);
                dt_rem = new DateTime(dt1.Year, dt1.Month, dt1.Day, dt2.Hour, dt2.Minute, dt2.Second);
                if(!OperateMyDB.InsertRow(text.Text, dt_rem))
                    MessageBox.Show("Records add error!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                else
                    MessageBox.Show("Records add saccsessfuly ", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (FormatException fe)
            {
                MessageBox.Show("Incorrectly date or time. Add stop!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                date1.Text = DateTime.Now.Day + "." + DateTime.Now.Month + "." + DateTime.Now.Year;
                time1.Text = DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second;
            }
            NextActualDate = DateTime.MaxValue;
            scan = new Thread(new ThreadStart(ScaningBD));
            scan.Start();
            tmrForUpdate.Start();
            date1.Text = DateTime.Now.Day + "." + DateTime.Now.Month + "." + DateTime.Now.Year;
            time1.Text = DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second;
        }

        /// <summary>
        /// Raises the expander above the other content while it is open.
        /// </summary>
        private void menuExpanded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Panel.SetZIndex(menuArea, 50);
        }
        private void menuCollapsed(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Panel.SetZIndex(menuArea, 0);
        }

        /// <summary>
        /// Goes through the tray handler so its menu items switch along with the window.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            menuArea.IsExpanded = false;
            System.Windows.Controls.Panel.SetZIndex(menuArea, 0);
            tr.hide_Click(null, System.EventArgs.Empty) ;
        }        

        /// <summary>
        /// The tray object is made on first activation, and the null check keeps it to one.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (tr == null)
                tr = new Trey(this);
        }   

        /// <summary>
        /// Window2 reads row 0 in its constructor, so it opens only when rows exist. Its edits can
        /// move times, hence the rescan after it closes.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            menuArea.IsExpanded = false;
            System.Windows.Controls.Panel.SetZIndex(menuArea, 0); 
            if (OperateMyDB.CountRow > 0)
            {
                wnd2 = new Window2();
                wnd2.Owner = this;
                wnd2.ShowDialog();

                NextActualDate = DateTime.MaxValue;
                scan = new Thread(new ThreadStart(ScaningBD));
                scan.Start();
                tmrForUpdate.Start();
            }
            else
                MessageBox.Show("No records", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
