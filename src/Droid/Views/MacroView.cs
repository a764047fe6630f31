/*
 * Builds the editing panel for one macro menu item: a header with an add icon, and a list of the
 * macro's actions. The actions are the menu items stored at place 2 under the macro's Id, kept in
 * Actions sorted by Column. Before adding or editing an action, the panel saves the macro item
 * with the grid position held by the WidgetEditActivity, so the macro has an Id. It then opens
 * another WidgetEditActivity for the action with that Id as pageNo. Reordering swaps Column values
 * and saves both items, deleting removes the action from storage and from Actions, and after
 * either the adapter is notified.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraviNor.Droid.Views
{
    public class MacroView : LinearLayout
    {
        WidgetEditActivity activity;
        DraviNor.Model.Beans.MenuItem item;
        ListView actionsList;
        int displayHeight;

        /// <summary>
        /// Its order is the on-screen order; it is handed to the adapter at construction, and each
        /// handler below edits it in place before calling NotifyDataSetChanged.
        /// </summary>
        public List<DraviNor.Model.Beans.MenuItem> Actions = new List<DraviNor.Model.Beans.MenuItem>();
        public ActionsAdapter Adapter;

        public MacroView(WidgetEditActivity activity, DraviNor.Model.Beans.MenuItem item, bool horizontally) : base(activity)
        {
            this.activity = activity;
            this.item = item;

            Orientation = Orientation.Vertical;

            // In horizontal mode the usable height is the shorter display side less the title,
            // status and navigation bars; for example 1080 minus 100, 60 and 120 gives 800, so the
            // list gets 266 pixels. Otherwise the longer side is used whole.
            if (horizontally)
            {
                int actionBarHeight = 0;

                int titleBarHeight = Util.TitleBarHeight(activity);
                int statusBarHeight = Util.StatusBarHeight(activity);
                int naviBarHeight = Util.NavigationBarHeight(activity);

                displayHeight = Math.Min(Util.DisplayWidth(activity), Util.DisplayHeight(activity)) - titleBarHeight - statusBarHeight - naviBarHeight - actionBarHeight;
            } else
            {
                displayHeight = Math.Max(Util.DisplayWidth(activity), Util.DisplayHeight(activity));
            }

            // Actions are fetched by the macro's site, place 2 and the macro's Id as parent, then
            // sorted by Column so that list position follows the stored order.
            Actions.AddRange(DraviNor.Model.Database.Instance.GetMenuItems(item.Site, (byte)2, item.Id).OrderBy(a => a.Column));

            LinearLayout addActionLayout = new LinearLayout(activity)
            {
                Orientation = Orientation.Horizontal
            };
            TextView addAction = new TextView(activity)
            {
                Text = activity.GetString(Resource.String.AddAction),
                TextSize = 18,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 1)
            };
            addActionLayout.AddView(addAction);
            ImageView addIcon = new ImageView(activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            };
            addIcon.SetImageResource(Resource.Drawable.ic_add);
            addIcon.Click += (object sender, EventArgs args) =>
            {
                this.item.Column = activity.column;
                this.item.Row = activity.row;
                this.item.PageNo = activity.pageNo;
                this.item.Place = activity.place;
                this.item.Id = Database.Instance.SaveMenuItem(this.item);

                Intent intent = new Intent(Context, typeof(WidgetEditActivity));
                // The new action goes after the last one: with Columns 0, 1 and 4 the next is 5,
                // and with no actions the -1 becomes 0.
                int column = Actions.Count > 0 ? Actions.Max(a => a.Column) : -1;
                intent.PutExtra("place", 2);
                intent.PutExtra("pageNo", this.item.Id);
                intent.PutExtra("column", column + 1);
                intent.PutExtra("row", 0);
                (Context as Activity).StartActivityForResult(intent, 0);
            };
            addActionLayout.AddView(addIcon);
            AddView(addActionLayout);
            actionsList = new ListView(activity)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, displayHeight / 3)
            };
            // Keeps the list scrolling on its own when it sits inside a scrolling parent.
            actionsList.SetOnTouchListener(new MacroTouchListener());
            actionsList.ItemClick += ((object o, AdapterView.ItemClickEventArgs e) =>
            {
                // The tapped action is read again from the database by Id; if that lookup returns
                // null, no menu is shown.
                int actionId = ObjectTypeHelper.Cast<DraviNor.Model.Beans.MenuItem>(actionsList.GetItemAtPosition(e.Position)).Id;
                DraviNor.Model.Beans.MenuItem action = Database.Instance.GetMenuItem(actionId);
                if (action != null)
                {
                    PopupMenu popup = new PopupMenu(Context, this);
                    popup.Inflate(Resource.Menu.miActions);

                    // Up is hidden for the first row and Down for the last, so the swaps below
                    // never index outside Actions.
                    if (e.Position == 0)
                    {
                        popup.Menu.FindItem(Resource.Id.itEditActionUp).SetVisible(false);
                    }
                    if (e.Position == Actions.Count - 1)
                    {
                        popup.Menu.FindItem(Resource.Id.itEditActionDown).SetVisible(false);
                    }
                    popup.DismissEvent += (object s, PopupMenu.DismissEventArgs args) => { };
                    popup.MenuItemClick += (object s, PopupMenu.MenuItemClickEventArgs arg) =>
                    {
                        // Editing also saves the macro first, then reopens the action with
                        // widgetId set and its own Column kept.
                        if (arg.Item.ItemId == Resource.Id.itEditAction)
                        {
                            this.item.Column = activity.column;
                            this.item.Row = activity.row;
                            this.item.PageNo = activity.pageNo;
                            this.item.Place = activity.place;
                            this.item.Id = DraviNor.Model.Database.Instance.SaveMenuItem(this.item);

                            Intent intent = new Intent(Context, typeof(WidgetEditActivity));
                            intent.PutExtra("widgetId", action.Id);
                            intent.PutExtra("place", 2);
                            intent.PutExtra("pageNo", this.item.Id);
                            intent.PutExtra("column", action.Column);
                            intent.PutExtra("row", 0);
                            (Context as Activity).StartActivityForResult(intent, 0);
                        }
                        else if (arg.Item.ItemId == Resource.Id.itDeleteAction)
                        {
                            // The action is removed from storage and then from Actions by Id,
                            // which drops every entry with that Id.
                            Common.DeleteMenuItem(action);
                            Actions.RemoveAll(a => a.Id == actionId);
                            (Adapter as BaseAdapter).NotifyDataSetChanged();
                        }
                        else if (arg.Item.ItemId == Resource.Id.itEditActionUp)
                        {
                            // Moving up swaps Column values with the row above and saves both
                            // before moving the item in the list. If position 0 has Column 3 and
                            // position 1 has Column 5, moving row 1 up gives it Column 3 and the
                            // other row Column 5. The list then holds them in that new order,
                            // still sorted by Column.
                            DraviNor.Model.Beans.MenuItem i = Actions[e.Position];
                            int column = Actions[e.Position - 1].Column;
                            Actions[e.Position - 1].Column = i.Column;
                            Database.Instance.SaveMenuItem(Actions[e.Position - 1]);
                            Actions[e.Position].Column = column;
                            Database.Instance.SaveMenuItem(Actions[e.Position]);
                            Actions.RemoveAt(e.Position);
                            Actions.Insert(e.Position - 1, i);
                            (Adapter as BaseAdapter).NotifyDataSetChanged();
                        }
                        else if (arg.Item.ItemId == Resource.Id.itEditActionDown)
                        {
                            // The mirror of moving up: Column values are swapped with the row
                            // below, both rows are saved, and the item moves one place down.
                            DraviNor.Model.Beans.MenuItem i = Actions[e.Position];
                            int column = Actions[e.Position + 1].Column;
                            Actions[e.Position + 1].Column = i.Column;
                            Database.Instance.SaveMenuItem(Actions[e.Position + 1]);
                            Actions[e.Position].Column = column;
                            Database.Instance.SaveMenuItem(Actions[e.Position]);
                            Actions.RemoveAt(e.Position);
                            Actions.Insert(e.Position + 1, i);
                            (Adapter as BaseAdapter).NotifyDataSetChanged();
                        }
                    };
                    popup.Show();
                }
            });

            Adapter = new ActionsAdapter(activity, Actions);
            actionsList.Adapter = Adapter;
            AddView(actionsList);
        }

        /// <summary>
        /// On touch-down it asks the parent not to intercept, and on touch-up it allows
        /// interception again, so the list keeps a vertical drag for itself. Every event is then
        /// passed to the view's own handling and reported as consumed.
        /// </summary>
        public class MacroTouchListener : Java.Lang.Object, View.IOnTouchListener
        {
            public bool OnTouch(View v, MotionEvent e)
            {
                switch (e.Action)
                {
                    case MotionEventActions.Down:
                        v.Parent.RequestDisallowInterceptTouchEvent(true);
                        break;
                    case MotionEventActions.Up:
                        v.Parent.RequestDisallowInterceptTouchEvent(false);
                        break;
                }
                v.OnTouchEvent(e);
                return true;
            }
        }
    }
}
