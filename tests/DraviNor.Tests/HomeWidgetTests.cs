/*
 * Drives the home-screen widget end to end through AppDriver: the launcher's "widget add" and
 * "widget tap" commands, the activities a tap opens, and the log lines the app writes when it
 * redraws the widget or speaks. The integer parameter "desktop.widget.mode" and the widget's saved
 * MenuItem decide what a tap does: it reports that editing is off, attaches a site, opens the tile
 * editor, or runs the item over a connection of its own. Results are read from app.Log, the top
 * activity, the database, and the controller's State, which the tests lock around every access.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Host;
using DraviNor.Droid;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Xunit;

namespace DraviNor.Tests
{
    /// <summary>
    /// The home-screen widget (placed, updated and tapped through the launcher), the control it
    /// runs in NeoWidgetActivity against the controller stand-in, and the video screen.
    /// </summary>
    public class HomeWidgetTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own driver,
        /// and Dispose releases it afterwards.
        /// </summary>
        private readonly AppDriver app = new AppDriver();

        public void Dispose() => app.Dispose();

        private static string Text(int id) => AppDriver.Text(id);

        /// <summary>Places a widget as the home screen does; returns its id.</summary>
        private int AddWidget()
        {
            app.Do("widget add");
            // The launcher logs one "-- widget N placed" line for each placement, and the last
            // match is taken because the log still holds earlier placements.
            return int.Parse(Regex.Matches(app.Log, @"-- widget (\d+) placed").Last().Groups[1].Value);
        }

        /// <summary>The text of NeoWidgetActivity's message line.</summary>
        private string WidgetMessage() => ((Android.Widget.TextView)AndroidHost.FindView("message"))?.Text;

        /// <summary>
        /// A site with its code saved, used once in the app (which keeps its zones), then the
        /// app's process as Android starts it for a widget alone: no activity and no connection
        /// of the app's own.
        /// </summary>
        private Site StartForTheWidgetOnly()
        {
            var site = app.AddSite(SiteConnection.DemoCode, true);
            app.Launch();
            app.WaitForView("gridLayout");
            // Resetting the host drops every activity, and clearing NeoActivity.Con removes the
            // app's connection; only what the database holds remains.
            AndroidHost.Reset();
            NeoActivity.Con = null;
            // The site is read again so that it carries what the app saved during the launch, not
            // the object AddSite returned.
            return Database.Instance.GetSite(site.Id);
        }

        [Fact]
        public void TheFirstTapAttachesASiteTheNextOpensTheEditorAndTheWidgetShowsWhatWasSaved()
        {
            // Mode 1 lets a tap on a widget with no site open the site list.
            Database.Instance.SaveIntParameter("desktop.widget.mode", 1);
            var site = app.AddSite();
            app.Launch();
            app.WaitForView("loginButton");
            int id = AddWidget();
            // A new widget draws its default text until a site and tile are saved for it.
            Assert.Contains("[widget " + id + "] widget_text=\"DraviNor widget\"", app.Log);

            app.Do("widget tap");
            app.WaitForTop<SitesActivity>();
            app.Do("item sitesView 0");
            app.WaitForTop<MainActivity>();
            // Picking the first site stores it on the widget's menu item, which is looked up by
            // the widget id.
            Assert.Equal(site.Id, Database.Instance.GetMenuItemWidget(id).Site);

            // The widget still takes taps: an item without a type opens the tile editor.
            app.Do("widget tap");
            app.WaitForTop<WidgetEditActivity>();
            // The zone checkbox is found by its formatted label; saving gives the item type 1 and
            // a zone set with Zone0 on.
            app.Do("check \"" + string.Format(Text(Resource.String.Zone), 1) + "\" on").Do("type widgetEditName Arm house").Do("menu miSave");
            // The redraw line for this widget must show the new name and the arming icon.
            app.WaitFor(() => app.Log.Contains("[widget " + id + "] widget_text=\"Arm house\", ibIcon=@arm_process"), "the widget redrawn");
            var item = Database.Instance.GetMenuItemWidget(id);
            Assert.Equal((1, site.Id, true), (item.Type, item.Site, Database.Instance.GetZoneSet(item.ZoneSetId).Zone0));
        }

        [Fact]
        public void InWidgetMode0ATapSaysEditingIsOff()
        {
            app.Launch();
            app.WaitForView("startDemo");
            AddWidget();
            app.Do("widget tap");
            app.WaitForTop<NeoWidgetActivity>();
            Assert.Equal("Edycja widgetów wyłączona!", app.WaitForDialogMessage());
            app.Do("dialog OK");
            // Dismissing the dialog finishes NeoWidgetActivity.
            app.WaitFor(() => !AndroidHost.Activities.Any(a => a is NeoWidgetActivity), "the widget window closed");
        }

        [Fact]
        public void TheWidgetsMacroArmsAndOpensTheWicketOverItsOwnConnectionThenCloses()
        {
            var site = StartForTheWidgetOnly();
            Database.Instance.SaveIntParameter("desktop.widget.mode", 2);
            int id = AddWidget();
            // The widget's item is a user macro, found by Place DesktopWidget and PageNo set to
            // the widget id; its steps are items with Place 2 whose PageNo is the macro's id, told
            // apart by Column.
            var macro = new MenuItem { Site = site.Id, Place = (int)PlaceType.DesktopWidget, PageNo = id, Type = Constants.MenuItemUser, Name = "Leaving" };
            // The macro's id has to exist before its steps can point to it.
            macro.Id = Database.Instance.SaveMenuItem(macro);
            int zones = Database.Instance.SaveZoneSet(new ZoneSet { Site = site.Id, Zone0 = true });
            Database.Instance.SaveMenuItem(new MenuItem { Site = site.Id, Place = 2, PageNo = macro.Id, Column = 0, Type = Constants.MenuItemArming, ZoneSetId = zones });
            Database.Instance.SaveMenuItem(new MenuItem { Site = site.Id, Place = 2, PageNo = macro.Id, Column = 1, Type = Constants.MenuItemWicket, Var1U = true });

            app.Do("widget tap");
            app.WaitForTop<NeoWidgetActivity>();
            app.WaitFor(() => app.Log.Contains("[speech] " + Text(Resource.String.operation_armed) + "\n"), "the arming told");
            app.WaitFor(() => app.Log.Contains("[speech] " + Text(Resource.String.open_wicket_sent) + "\n"), "the wicket told");
            app.WaitFor(() =>
            {
                lock (app.Controller.State)
                    return app.Controller.State.Events.Any(e => e.Name.StartsWith("Wicket opened"));
            }, "the wicket opened");
            // Only zone 0 is armed, which matches the single Zone0 flag of the saved zone set.
            lock (app.Controller.State)
                Assert.Equal((true, false), (app.Controller.State.Zones[0].Armed, app.Controller.State.Zones[1].Armed));
            // Because the app has no activity of its own here, the widget window's end leaves no
            // activity at all.
            app.WaitFor(() => AndroidHost.Activities.Count == 0, "the widget window closed");
        }

        [Fact]
        public void ARefusedLoginASiteWithoutItsCodeAndAGoneSiteEachStopTheWidget()
        {
            var site = StartForTheWidgetOnly();
            Database.Instance.SaveIntParameter("desktop.widget.mode", 1);
            // A wrong TCP code makes the controller refuse the login.
            site.TcpCode = "WRONG";
            Database.Instance.SaveSite(site);
            int id = AddWidget();
            Database.Instance.SaveMenuItem(new MenuItem { Site = site.Id, Place = (int)PlaceType.DesktopWidget, PageNo = id, Type = Constants.MenuItemFire, Name = "Fire" });

            // The controller refuses the TCP code: the window tells of it and stays, nothing is sent.
            app.Do("widget tap");
            app.WaitForTop<NeoWidgetActivity>();
            app.WaitFor(() => WidgetMessage() == "Problemy z logowaniem", "the login problem told");
            lock (app.Controller.State)
                Assert.DoesNotContain(app.Controller.State.Events, e => e.Name.StartsWith("Fire alarm"));
            app.Do("click cancel");
            app.WaitFor(() => AndroidHost.Activities.Count == 0, "the widget window closed");

            // With the site's code cleared, the tap stops before connecting and names the site in
            // a dialog.
            site.Code = null;
            Database.Instance.SaveSite(site);
            app.Do("widget tap");
            Assert.Equal(string.Format(Text(Resource.String.no_site_connection), "Test site"), app.WaitForDialogMessage());
            app.Do("dialog OK");
            app.WaitFor(() => AndroidHost.Activities.Count == 0, "the widget window closed");

            // Once the site is deleted, the widget's item refers to a site that is gone, and the
            // tap shows the no_widget_full_version text.
            Database.Instance.DeleteSite(site.Id);
            app.Do("widget tap");
            Assert.Equal(Text(Resource.String.no_widget_full_version), app.WaitForDialogMessage());
        }

        [Fact]
        public void AFilmingStartWidgetOpensTheVideoScreenWhichPlaysItsStreamAndClosesWithUp()
        {
            var site = StartForTheWidgetOnly();
            Database.Instance.SaveIntParameter("desktop.widget.mode", 1);
            int id = AddWidget();
            // A filming-start item needs no name and no zones.
            Database.Instance.SaveMenuItem(new MenuItem { Site = site.Id, Place = (int)PlaceType.DesktopWidget, PageNo = id, Type = Constants.MenuItemFilmingStart });

            app.Do("widget tap");
            app.WaitForTop<VideoActivity>();
            // The video screen logs the stream it plays: an http or https address ending in .flv.
            Assert.Matches(@"\[video\] https?://\S+\.flv", app.Log);
            // The widget's run ends (closing its connection) under the video screen, which stays.
            app.Do("wait 2000");
            Assert.IsType<VideoActivity>(app.Top);
            // Up leads back to NeoWidgetActivity, which is still below the video screen.
            app.Do("menu up");
            app.WaitForTop<NeoWidgetActivity>();
        }
    }
}
