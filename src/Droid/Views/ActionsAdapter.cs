using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace DraviNor.Droid.Views
{
    /// <summary>
    /// The actions of a macro in run order, one row each: the action's name, or its type's name
    /// when it has none.
    /// </summary>
    public class ActionsAdapter : BaseAdapter<DraviNor.Model.Beans.MenuItem>
    {
        private readonly Activity context;
        private readonly List<DraviNor.Model.Beans.MenuItem> actions;

        public ActionsAdapter(WidgetEditActivity context, List<DraviNor.Model.Beans.MenuItem> actions)
        {
            this.context = context;
            this.actions = actions;
        }

        public override int Count
        {
            get { return actions.Count; }
        }

        public override DraviNor.Model.Beans.MenuItem this[int position]
        {
            get { return actions[position]; }
        }

        public override long GetItemId(int position)
        {
            return actions[position].Id;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            TextView view = convertView as TextView ?? new TextView(context) { TextSize = 18 };
            var action = actions[position];
            view.Text = string.IsNullOrEmpty(action.Name) ? DraviNor.Droid.Widgets.WidgetFactory.GetWidget(context, action).TypeName : action.Name;
            return view;
        }
    }
}
