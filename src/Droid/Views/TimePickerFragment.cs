/*
 * Shows a 24-hour time picker dialog that starts at a given time. It passes the chosen hour and
 * minute, on today's date with seconds set to zero, to the callback given to NewInstance.
 */
using System;
using Android.OS;
using Android.App;
using Android.Text.Format;
using Android.Widget;

namespace DraviNor.Droid.Views
{
    public class TimePickerFragment : DialogFragment, TimePickerDialog.IOnTimeSetListener
    {
        public static readonly string TAG = "MyTimePickerFragment";
        DateTime time;
        /// <summary>
        /// Starts as an empty delegate, so OnTimeSet can call it even when no callback was
        /// supplied.
        /// </summary>
        Action<DateTime> timeSelectedHandler = delegate { };

        public TimePickerFragment()
        {
            time = DateTime.Now;
        }

        public TimePickerFragment(DateTime time)
        {
            this.time = time;
        }

        public static TimePickerFragment NewInstance(DateTime time, Action<DateTime> onTimeSelected)
        {
            var frag = new TimePickerFragment(time);
            frag.timeSelectedHandler = onTimeSelected;
            return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Only the hour and minute of time are shown; its date is dropped.
            return new TimePickerDialog(Activity, this, time.Hour, time.Minute, true);
        }

        public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
        {
            DateTime currently = DateTime.Now;
            // The date is always today, whatever the starting time was: picking 07:30 gives today
            // at 07:30:00.
            DateTime t = new DateTime(currently.Year, currently.Month, currently.Day, hourOfDay, minute, 0);
            timeSelectedHandler(t);
        }
    }
}
