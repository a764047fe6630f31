/*
 * Shows a paged grid of menu widgets built from stored page and menu items, and keeps those
 * widgets updated. GenerateMenu rebuilds the grid from the database, creating a default 4×3 page
 * when none is stored. While the activity is started, a background loop asks every widget to
 * refresh its status once per second on the UI thread. SMS messages from the site's device phone
 * are passed to every widget. The edit popup switches MenuDefining, which recolors the action bar
 * and the title and regenerates the current page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Console = System.Console;

using DraviNor.Droid.Widgets;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid
{

	[Activity(Label = "@string/sms_control_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = Android.Content.PM.ScreenOrientation.SensorLandscape)]
	public class SmsControlActivity : NeoActivity, IWidgetMenu {

		/// <summary>
		/// Screen and bar sizes cached in OnCreate and used by GenerateMenu to divide the free area
		/// among the grid cells.
		/// </summary>
		int displayWidth, displayHeight, titleBarHeight, statusBarHeight, navigationBarHeight;

		/// <summary>
		/// Keeps the refresh loop started in OnStart running. OnStop clears it.
		/// </summary>
		private bool working;
		public bool MenuDefining { get; set; }
		/// <summary>
		/// Height subtracted from the free area beneath the grid before row height is computed.
		/// </summary>
		private int bottomHeight = 50;
		public int CurrentPageNo { get; set; }
		public MenuItem Clipboard { get; set; }

		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);

			ActionBar.SetHomeButtonEnabled(true);
			ActionBar.SetDisplayHomeAsUpEnabled(true);

			displayWidth = Util.DisplayWidth(this);
			displayHeight = Util.DisplayHeight(this);
			titleBarHeight = Util.TitleBarHeight(this);
			statusBarHeight = Util.StatusBarHeight(this);
			navigationBarHeight = Util.NavigationBarHeight(this);

			SetContentView(Resource.Layout.sms_control_view);
		}

		protected override void OnStart() {
			base.OnStart();
			// The grid is rebuilt from page 0 on every start.
			GenerateMenu(0);

			working = true;
			var task = Task.Factory.StartNew(() => {
				// The loop checks the flag only after each one-second sleep, so it may run one
				// more pass after OnStop before it ends.
				while (working) {
					System.Threading.Thread.Sleep(1000);
					RunOnUiThread(()=> {
						GridLayout grid = FindViewById<GridLayout>(Resource.Id.sms_control_grid);
						if (grid != null) {
							for (int childIndex=0; childIndex<grid.ChildCount; childIndex++) {
								MenuItemWidget widget = grid.GetChildAt(childIndex) as MenuItemWidget;
								try {
									// A null model is passed here. A child that is not a
									// MenuItemWidget casts to null, and the catch absorbs the
									// resulting exception.
									widget.OnStatus(Con.Site, null);
								}
								catch (Exception e) {
								}
							}
						}
					});
				}
			});
		}

		protected override void OnStop() {
			base.OnStop();
			working = false;
		}


		public override bool OnCreateOptionsMenu(IMenu menu) {
			MenuInflater.Inflate(Resource.Menu.sms_control_menu, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item) {
			switch (item.ItemId) {
				case Resource.Id.edit:
					View intentButton = FindViewById(Resource.Id.edit);
					var popup = new Android.Widget.PopupMenu(this, intentButton);
					popup.Inflate(Resource.Menu.widget_menu_options_button);
					// Only the option that changes the current mode is shown: "define" while
					// viewing, "save" while defining.
					if (MenuDefining) popup.Menu.FindItem(Resource.Id.menu_define_menu).SetVisible(false); else popup.Menu.FindItem(Resource.Id.menu_save_menu).SetVisible(false);

					popup.MenuItemClick += (s1, arg1) => {
						if (arg1.Item.ItemId == Resource.Id.menu_define_menu) {
							MenuDefining = true;
							// OnStatus is called first so the action bar color and the title
							// follow the new mode, then the page is rebuilt in that mode.
							OnStatus(Con.Site, null);
							GenerateMenu(CurrentPageNo);
						}
						else if (arg1.Item.ItemId == Resource.Id.menu_save_menu) {
							MenuDefining = false;
							OnStatus(Con.Site, null);
							GenerateMenu(CurrentPageNo);
						}
					};

					popup.DismissEvent += (s2, arg2) => {
						Console.WriteLine("menu dismissed");
					};
					popup.Show();
					return true;
				case Android.Resource.Id.Home:
					Finish();
					return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		protected override void OnClosed(Site site, int reason) {
			base.OnClosed(site, reason);

			Finish();
		}

		/// <summary>
		/// Rebuilds the grid for one page of place 1 of the current site and records that page as
		/// CurrentPageNo.
		/// </summary>
		public void GenerateMenu(int pageNo) {

				CurrentPageNo = pageNo;

				GridLayout grid = FindViewById<GridLayout>(Resource.Id.sms_control_grid);
				if (grid != null) {
					grid.RemoveAllViews();

					PageItem pageItem = Model.Database.Instance.GetPageItem(Con.Site.Id, 1, pageNo);
					// A page missing from the database is created and saved with 4 rows and 3
					// columns and no items, so a later call finds it.
					if (pageItem == null) {
						pageItem = new PageItem { Site = Con.Site.Id, Place = 1, No = (byte)pageNo, RowCount = 4, ColumnCount = 3, Items = new List<MenuItem>() };
						Model.Database.Instance.SavePageItem(pageItem);
					}

					IEnumerable<MenuItem> items = Model.Database.Instance.GetMenuItems(Con.Site.Id, 1, pageNo);
					if (pageItem != null) {
						grid.ColumnCount = pageItem.ColumnCount;
						grid.RowCount = pageItem.RowCount;
						for (int row = 0; row < grid.RowCount; row++) {
							for (int column = 0; column < grid.ColumnCount; column++) {
								// Each cell takes the stored item at its row and column. Otherwise
								// it gets an Empty-type placeholder, so the grid always has
								// RowCount × ColumnCount children in row-major order.
								var item = items.Where(mi => mi.Row == row && mi.Column == column).FirstOrDefault();
								if (item == null) {
									item = new MenuItem { Type = (byte)WidgetTypes.Empty, Column = (byte)column, Row = (byte)row, PageNo = (byte)pageNo, Place = 1, Site = Con.Site.Id };
								}
								int widgetWidth, widgetHeight;
								// Example: a width of 1920 over 3 columns gives 640. A height of
								// 1080 minus bars of 56, 24 and 48 and the bottom strip of 50
								// leaves 902, and 902 / 4 rows gives 225 by integer division.
								widgetWidth = displayWidth / grid.ColumnCount;
								widgetHeight = (displayHeight - titleBarHeight - statusBarHeight - navigationBarHeight - bottomHeight) / grid.RowCount;
								item.WidgetWidth = widgetWidth;
								item.WidgetHeight = widgetHeight;
								item.RowCount = grid.RowCount;
								item.ColumnCount = grid.ColumnCount;
								var widget = Droid.Widgets.WidgetFactory.GetWidget(this, item);
								widget.LayoutParameters = new FrameLayout.LayoutParams(widgetWidth, widgetHeight);
								widget.Con = Con;
								widget.Site = Con.Site;
								grid.AddView(widget);
							}
						}
						// New widgets are given the last status received, if there is one, so they
						// do not wait for the next update.
						if (Con != null && Con.LastStatus != null) {
							for (int childIndex = 0; childIndex < grid.ChildCount; childIndex++) {
								MenuItemWidget widget = grid.GetChildAt(childIndex) as MenuItemWidget;
								try {
									widget.OnStatus(Con.Site, Con.LastStatus);
								}
								catch (Exception e) {
								}
							}
						}
					}
				}
		}

		public override void OnStatus(Site site, Model.NeoModel model) {
			base.OnStatus(site, model);

			// Dark green marks define mode. Otherwise the action bar is set to RGB(33, 33, 33).
			if (MenuDefining) ActionBar.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.DarkGreen));
			else ActionBar.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Rgb(33, 33, 33)));

			if (MenuDefining) Title = GetString(Resource.String.sms_control_define_title);
			else Title = GetString(Resource.String.sms_control_activity_title);
		}

		protected override void OnSmsMessage(Android.Telephony.SmsMessage message) {
			// Only the last nine characters of each number are compared, so prefixes are ignored.
			// Example: a 12-character address is compared from index 3 onward. Numbers shorter
			// than nine characters never match.
			if (message.OriginatingAddress != null && message.OriginatingAddress.Length >= 9) {
				var messagePhoneNo = message.OriginatingAddress.Substring(message.OriginatingAddress.Length - 9);
				if (Con.Site.DevicePhone != null && Con.Site.DevicePhone.Length >= 9) {
					var sitePhoneNo = Con.Site.DevicePhone.Substring(Con.Site.DevicePhone.Length - 9);
					if (messagePhoneNo == sitePhoneNo) {
						// The widgets are touched on the UI thread because the message can arrive
						// from elsewhere.
						RunOnUiThread(() => {
							GridLayout grid = FindViewById<GridLayout>(Resource.Id.sms_control_grid);
							if (grid != null) {
								for (int childIndex = 0; childIndex < grid.ChildCount; childIndex++) {
									MenuItemWidget widget = grid.GetChildAt(childIndex) as MenuItemWidget;
									try {
										widget.OnSmsMessage(message);
									}
									catch (Exception e) {
									}
								}
							}
						});
					}
				}
			}
		}

		public void NextPage() {

		}

		public void PrevPage() {

		}
	}
}
