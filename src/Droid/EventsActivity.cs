/*
 * Shows a paged list of events that arrive over NeoActivity.Con, fifty at a time. LoadEvents moves
 * a page offset forward, asks the connection for that page and shows a progress dialog, while a
 * background thread waits until OnEvents reports the page or twenty seconds pass. OnEvents appends
 * the non-BEEP events to a list that EventsAdapter shares by reference, refreshes the ListView and
 * sets fullLoad when a page comes back short. More pages are requested on start, by the more
 * button, by a double tap on an item or by scrolling to the bottom, and any of these stops once
 * fullLoad is set. Errors from these requests are written to the database log rather than
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Speech;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid
{
	[Activity(Label = "@string/events_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = Android.Content.PM.ScreenOrientation.Behind)]
	public class EventsActivity : NeoActivity
	{
		/// <summary>
		/// Starts one page before zero so the first increment in LoadEvents gives offset 0, then
		/// 50, 100 and so on.
		/// </summary>
		private short loadIdx = -50;

		/// <summary>
		/// eventsLoaded is cleared when a request goes out and set again by OnEvents, which ends
		/// the progress wait; once fullLoad is true, no trigger requests more.
		/// </summary>
		private bool eventsLoaded = true, fullLoad = false;
		/// <summary>
		/// Time of the latest request; the wait loop gives up 20 seconds after it.
		/// </summary>
		private DateTime startLoadingTime = System.DateTime.Now;

		/// <summary>
		/// The adapter gets this same instance, so items added here appear once the adapter is
		/// notified.
		/// </summary>
		private readonly List<DraviNor.Model.Beans.Event> events = new List<DraviNor.Model.Beans.Event>();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            SetContentView(Resource.Layout.events);

            ListView eventsList = FindViewById<ListView>(Resource.Id.events_list);

            // Captured by the click handler, so it lasts across clicks for the life of this
            // activity instance.
            long lastClickTime = 0;

			eventsList.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
            {
                var item = ObjectTypeHelper.Cast<Event>(eventsList.GetItemAtPosition(e.Position));

                // Two clicks less than 300 ms apart count as a double tap and request the next
                // page; for example, clicks at 1000 and 1250 ms differ by 250 and trigger a load.
                long clickTime = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                if (clickTime - lastClickTime < 300)
                {
                    if (!this.fullLoad)
                    {
                        try
                        {
                            this.LoadEvents();
                        }
                        catch (Exception ex)
                        {
                            Database.Instance.SaveLogItem(new LogItem { Place = "EventsActivity.ItemClick", Message = ex.Message, Type = (byte)LogItem.TYPE_ERROR, Time = System.DateTime.Now });
                        }
                    }

                    lastClickTime = 0;
                }

                lastClickTime = clickTime;
            };

			eventsList.SetOnScrollListener(new EventsScrollListener(this));

            FindViewById<Button>(Resource.Id.events_more).Click += (object s, EventArgs e) =>
            {
                if (!this.fullLoad)
                {
                    try
                    {
                        this.LoadEvents();
                    }
                    catch (Exception ex)
                    {
                        Database.Instance.SaveLogItem(new LogItem { Place = "EventsActivity.EventsMore", Message = ex.Message, Type = (byte)LogItem.TYPE_ERROR, Time = System.DateTime.Now });
                    }
                }
            };

            // The adapter reads the activity's list directly instead of a copy.
            eventsList.Adapter = new EventsAdapter(this, events);
		}

        /// <summary>
        /// Each request advances the page by 50; a call while not logged in leaves the index.
        /// </summary>
        private void LoadEvents()
        {
            ListView eventsList = FindViewById<ListView>(Resource.Id.events_list);

            // With no connection, or when not logged in, nothing happens: the offset is not moved
            // and no dialog is shown.
            if (NeoActivity.Con != null)
            {
                if (NeoActivity.Con.Logged)
                {
                    this.loadIdx += 50;
                    // The wait below depends on the reply coming back through OnEvents, which sets
                    // eventsLoaded.
                    NeoActivity.Con.GetEvents(this.loadIdx, 50, 100);
                    this.eventsLoaded = false;
                    // Restarts the 20 second timeout for this request.
                    this.startLoadingTime = System.DateTime.Now;

                    ProgressDialog progressDialog = ProgressDialog.Show(this, GetString(Resource.String.load_progress), GetString(Resource.String.load_events_log), true);

                    // The polling runs off the UI thread and checks every 100 ms, so the screen
                    // stays responsive; if no reply arrives, the dialog stays up for about 20
                    // seconds.
                    new Thread(async () =>
                    {
                        while (!this.eventsLoaded && this.startLoadingTime > System.DateTime.Now.AddSeconds(-20))
                            await Task.Delay(100);

                        // Dismiss has to run on the UI thread, is skipped while the activity is
                        // finishing, and ignores any exception it throws.
                        this.RunOnUiThread(() =>
                        {
                            if (!this.IsFinishing)
                                if (progressDialog != null)
                                    if (progressDialog.IsShowing)
                                        try
                                        {
                                            try
                                            {
                                                progressDialog.Dismiss();
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        catch
                                        {
                                        }
                        });

                    }).Start();
                }
            }
        }

        /// <summary>
        /// Each start requests the next page, and the list is never cleared, so a restart appends
        /// after the last page loaded.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            try
            {
                this.LoadEvents();
            }
            catch (Exception ex)
            {
                Database.Instance.SaveLogItem(new LogItem { Place = "EventsActivity.OnStart", Message = ex.Message, Type = (byte)LogItem.TYPE_ERROR, Time = System.DateTime.Now });
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// When the site closes, this screen closes too.
        /// </summary>
        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);

            Finish();
        }

        protected override void OnEvents(Site site, List<Event> events)
        {
            base.OnEvents(site, events);

            this.RunOnUiThread(() =>
            {
                // BEEP events are dropped here, so they are never shown.
                this.events.AddRange(from e in events where e.Type != (byte)Synergy.SynGSM3EventClasses.BEEP select e);

                ((EventsAdapter)FindViewById<ListView>(Resource.Id.events_list).Adapter).NotifyDataSetChanged();

                this.eventsLoaded = true;

                // The short-page test uses the unfiltered count; for example, 50 received with 3
                // BEEPs adds 47 and more may follow, while 30 received marks the end.
                if (events.Count < 50)
                    this.fullLoad = true;
            });
        }

        /// <summary>
        /// Nested so it can reach the private fullLoad and LoadEvents of the activity it is given.
        /// </summary>
        public class EventsScrollListener : Java.Lang.Object, AbsListView.IOnScrollListener
        {
            private readonly Context context;

            public EventsScrollListener(Context context)
            {
                this.context = context;
            }

            public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
            {
            }

            public void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState)
            {
                // CanScrollVertically(1) returning false means the bottom is reached; requiring
                // Idle gives one request per time scrolling stops, not one per frame.
                if (!view.CanScrollVertically(1) && scrollState == ScrollState.Idle)
                {
                    // OnCreate passes the owning EventsActivity as the context.
                    EventsActivity activity = this.context as EventsActivity;

                    if (!activity.fullLoad)
                    {
                        try
                        {
                            activity.LoadEvents();
                        }
                        catch (Exception ex)
                        {
                            Database.Instance.SaveLogItem(new LogItem { Place = "EventsActivity.OnScrollStateChanged", Message = ex.Message, Type = (byte)LogItem.TYPE_ERROR, Time = System.DateTime.Now });
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows the list owned by the activity, using each item's position as its id.
    /// </summary>
    public class EventsAdapter : BaseAdapter<DraviNor.Model.Beans.Event>
    {
        private List<DraviNor.Model.Beans.Event> events;
        private Activity context;

        public EventsAdapter(Activity context, List<DraviNor.Model.Beans.Event> events) : base()
        {
            this.context = context;
            this.events = events;
        }

        public override int Count
        {
            get
            {
                return events.Count;
            }
        }

        public override DraviNor.Model.Beans.Event this[int position]
        {
            get
            {
                return events[position];
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reuses a recycled row when one is given and inflates a new one only otherwise.
            var view = convertView;

            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.event_list_item, null);
            }

            TextView tvName = view.FindViewById<TextView>(Resource.Id.event_name);
            ImageView imgView = view.FindViewById<ImageView>(Resource.Id.event_icon);

            // A null or empty name is shown as blank text.
            tvName.Text = !string.IsNullOrEmpty(this.events[position].Name) ? this.events[position].Name : "";

            // Picks the icon from the event type; BEEP and any type not listed get the same icon.
            switch (this.events[position].Type)
            {
                case (byte)Synergy.SynGSM3EventClasses.NOISE_ENERGY_DETECTION:
                    imgView.SetImageResource(Resource.Drawable.noise_energy_detection);
                    break;
                case (byte)Synergy.SynGSM3EventClasses.ZONE_RESTORE:
                    imgView.SetImageResource(Resource.Drawable.no_siren);
                    break;
                case (byte)Synergy.SynGSM3EventClasses.ALARM_MEMORY:
                    imgView.SetImageResource(Resource.Drawable.filter);
                    break;
                case (byte)Synergy.SynGSM3EventClasses.ARM_ON:
                    imgView.SetImageResource(Resource.Drawable.now_arm);
                    break;
                case (byte)Synergy.SynGSM3EventClasses.ARMED_MODE_CHANGE:
                    imgView.SetImageResource(Resource.Drawable.button_arm);
                    break;
                case (byte)Synergy.SynGSM3EventClasses.BEEP:
                    imgView.SetImageResource(Resource.Drawable.about);
                    break;
                default:
                    imgView.SetImageResource(Resource.Drawable.about);
                    break;
            }

            TextView tvTime = view.FindViewById<TextView>(Resource.Id.event_time);

            // Shows the time as the string stored on the event, with no formatting.
            tvTime.Text = this.events[position].Time;

            return view;
        }
    }
}
