/*
 * Shows the stored sites in a list and acts on taps according to the mode passed in the starting
 * intent's "action" extra: choosing the start site, choosing a site for a home-screen widget, or
 * managing sites. OnCreate reads the extras into fields and wires the click handlers. OnStart
 * fills the list from the database each time the screen becomes visible. The window title and the
 * options menu are then set from the same mode field, so the extras must be read first, in
 * OnCreate.
 */
using System;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;

using DraviNor.Model;
using System.Collections.Generic;
using DraviNor.Model.Beans;


namespace DraviNor.Droid
{
    [Activity(Label = "@string/sites_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SitesActivity : NeoActivity
    {
        /// <summary>
        /// Numeric values match the "action" intent extra. A missing extra gives 0, which matches
        /// none of them, so the screen then opens the site editor on tap, shows the dialog title
        /// and shows the add item, which does nothing when tapped.
        /// </summary>
        public enum Actions { SelectSite = 1, Management = 2, SelectForWidget = 3 };

        private int action;
        /// <summary>
        /// Key of the widget being configured; it is 0 when the extra is absent, and in that case
        /// SelectForWidget mode saves nothing and just closes.
        /// </summary>
        private int widgetId;

        public override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // Only management mode gets the list title; both selection modes and an unknown mode
            // get the dialog title.
            if (action == (int)Actions.Management)
            {
                Window.SetTitle(GetString(Resource.String.activity_sites));
            }
            else
            {
                Window.SetTitle(GetString(Resource.String.sites_dialog));
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                action = Intent.GetIntExtra("action", 0);
                widgetId = Intent.GetIntExtra("widgetId", 0);
                ActionBar.SetHomeButtonEnabled(true);
                ActionBar.SetDisplayHomeAsUpEnabled(true);
                SetContentView(Resource.Layout.sites);
                var sitesView = FindViewById<ListView>(Resource.Id.sitesView);
                // Captured by the click handler below so it can tell a quick repeated tap on the
                // same row from a fresh one.
                long lastClickTime = 0;
                Site lastClickSite = null;
                sitesView.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
                {
                    var site = ((ListView)sitesView).GetItemAtPosition(e.Position).Cast<Site>();
                    // Milliseconds from ticks: one tick is 100 ns, so ticks are divided by 10,000.
                    var now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    // A second tap on the same site within 300 ms is swallowed, so a double tap
                    // runs the mode's action only once. On the first tap lastClickTime is 0, so
                    // the time test fails before lastClickSite, still null, is read.
                    if (now - lastClickTime < 300 && site.Id == lastClickSite.Id)
                    {
                        lastClickTime = 0;
                        lastClickSite = null;
                    }
                    else if (action == (int)Actions.SelectForWidget)
                    {
                        if (widgetId > 0)
                        {
                            // The widget can be referenced by a page item placed as a desktop
                            // widget and by a menu item. Each is updated only if it exists, so
                            // either record may be absent.
                            var pageItem = Database.Instance.GetPageItem(0, (int)PlaceType.DesktopWidget, widgetId);
                            if (pageItem != null)
                            {
                                pageItem.Site = site.Id;
                                Database.Instance.SavePageItem(pageItem);
                            }
                            var menuItem = Database.Instance.GetMenuItemWidget(widgetId);
                            if (menuItem != null)
                            {
                                menuItem.Site = site.Id;
                                Database.Instance.SaveMenuItem(menuItem);
                            }
                        }
                        Finish();
                    }
                    else if (action == (int)Actions.SelectSite)
                    {
                        // Persists the chosen start site under a fixed parameter key before
                        // closing.
                        Database.Instance.SaveIntParameter("start.site.id", site.Id);
                        Finish();
                    }
                    else
                    {
                        // Management mode, and any unrecognized mode, opens the editor for the
                        // tapped site.
                        var intent = new Intent(this, typeof(SiteActivity));
                        intent.PutExtra("siteId", site.Id);
                        StartActivity(intent);
                    }
                    lastClickTime = now;
                    lastClickSite = site;
                };

                // A long press opens the editor in every mode, including the selection modes.
                sitesView.ItemLongClick += (object o, AdapterView.ItemLongClickEventArgs e) =>
                {
                    var site = ((ListView)sitesView).GetItemAtPosition(e.Position).Cast<Site>();
                    var intent = new Intent(this, typeof(SiteActivity));
                    intent.PutExtra("siteId", site.Id);
                    StartActivity(intent);
                };

            }
            catch (Exception e)
            {
                // Failures are written to the database log and not rethrown, so the activity stays
                // open even if the handlers were never attached.
                Database.Instance.SaveLogItem(new LogItem() { Place = "SitesActivity.OnCreate", Message = e.Message, Type = LogItem.TYPE_ERROR, Time = DateTime.Now });
            }

        }

        protected override void OnStart()
        {
            base.OnStart();
            try
            {
                var sitesView = FindViewById<ListView>(Resource.Id.sitesView);

                // Loaded here and not in OnCreate, so sites added or changed in SiteActivity
                // appear when the user returns to this list.
                IEnumerable<Site> sites = Database.Instance.GetSites();
                ((ListView)sitesView).Adapter = new SitesAdapter(this, sites.ToList());

            }
            catch (Exception e)
            {
                Database.Instance.SaveLogItem(new LogItem() { Place = "SitesActivity.OnStart", Message = e.Message, Type = LogItem.TYPE_ERROR, Time = DateTime.Now });
            }

        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.sites_menu, menu);
            // Adding a site is offered only outside the two selection modes.
            if (action == (int)Actions.SelectSite || action == (int)Actions.SelectForWidget)
            {
                menu.FindItem(Resource.Id.action_add).SetVisible(false);
            }
            else
            {
                menu.FindItem(Resource.Id.action_add).SetVisible(true);
            }
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                // Sends siteId 0, unlike the list taps, which send a stored site's id; only
                // management mode acts on this item.
                case Resource.Id.action_add:
                    if (action == (int)Actions.Management)
                    {
                        var intent = new Intent(this, typeof(SiteActivity));
                        intent.PutExtra("siteId", 0);
                        StartActivity(intent);
                    }
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Ignores the reported site and model and always paints the action bar the same dark gray.
        /// </summary>
        public override void OnStatus(Site site, NeoModel model)
        {
            ActionBar.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Rgb(33, 33, 33)));

        }



    }
}
