/*
 * Modal viewer and editor over a snapshot of all notes, loaded once when the window is built.
 * number_stor indexes the shown row: previous and next move it and hide their button at either
 * end. Save writes the change through UpdateRow by NumberID and copies it into the snapshot. Its
 * constructor reads row 0.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Remember_v
{
    public partial class Window2 : Window
    {
        private int kol_data_in_BD = 0; 
        private int number_stor = 0;
        private System.Data.DataTable data = null;

        public Window2()
        {
            InitializeComponent();
            kol_data_in_BD = OperateMyDB.CountRow;
            data = OperateMyDB.GetData;

            text.Text = data.Rows[number_stor]["TextRemm"].ToString();
            DateTime dt = (DateTime)data.Rows[number_stor]["DateITime"];
            date1.Text = dt.Date.ToShortDateString();
            time1.Text = dt.TimeOfDay.ToString();
            previous.Visibility = Visibility.Hidden;
            // With one row there is nothing after it.
            if (data.Rows.Count == 1)
                next.Visibility = Visibility.Hidden;
            // Shows the 1-based position, e.g. "1 from 3".
            col.Content = number_stor + 1 + " from " + data.Rows.Count;
        }  

        private void previous_Click(object sender, RoutedEventArgs e)
        {
            next.Visibility = Visibility.Visible;
            // Checked before the decrement. For example, with 3 rows, moving from index 1 to 0
            // hides previous.
            if (number_stor == 1)
                previous.Visibility = Visibility.Hidden;
            number_stor--;
            text.Text = data.Rows[number_stor]["TextRemm"].ToString();
            DateTime dt = (DateTime)data.Rows[number_stor]["DateITime"];
            date1.Text = dt.Date.ToShortDateString();
            time1.Text = dt.TimeOfDay.ToString();
            col.Content = number_stor + 1 + " from " + data.Rows.Count;
        }

        private void next_Click(object sender, RoutedEventArgs e)
        {
            previous.Visibility = Visibility.Visible;
            // Checked before the increment. For example, with 3 rows, moving from index 1 to 2
            // hides next.
            if (number_stor == data.Rows.Count - 2)
                next.Visibility = Visibility.Hidden;
            number_stor++;
            text.Text = data.Rows[number_stor]["TextRemm"].ToString();
            DateTime dt = (DateTime)data.Rows[number_stor]["DateITime"];
            date1.Text = dt.Date.ToShortDateString();
            time1.Text = dt.TimeOfDay.ToString();
            col.Content = number_stor + 1 + " from " + data.Rows.Count;
        }

        /// <summary>
        /// Any exception in parsing lands in the catch and is reported as a bad date or time.
        /// UpdateRow itself reports failure only through false.
        /// </summary>
        private void save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DateTime dt1 = DateTime.Parse(date1.Text);
                DateTime dt2 = DateTime.Parse(time1.Text);
                DateTime dt_rem = new DateTime(dt1.Year, dt1.Month, dt1.Day, dt2.Hour, dt2.Minute, dt2.Second);
                // NumberID picks the record to change. A saved change is also written to the loaded
                // table, so browsing back to this record shows it.
                if (!OperateMyDB.UpdateRow((int)data.Rows[number_stor]["NumberID"], text.Text, dt_rem))
                    MessageBox.Show("Save error", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                else
                {
                    data.Rows[number_stor]["TextRemm"] = text.Text;
                    data.Rows[number_stor]["DateITime"] = dt_rem;
                    MessageBox.Show("Save successfuly", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch
            {
                MessageBox.Show("Incorrectly date or time", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
