/*
 * Shows a list of stored messages for one site, optionally filtered to one message type, and keeps
 * it current while the screen is open. OnCreate reads the site and type from the intent. OnStart
 * reloads the list from the database and hands it to MessagesAdapter. Later events edit that same
 * List instance in place and then ask the adapter to redraw. Incoming messages are prepended, a
 * menu action deletes all messages after confirmation, and a closed connection ends the activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Message = DraviNor.Model.Beans.Message;

namespace DraviNor.Droid
{
    [Activity(Label = "@string/messages_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MessagesActivity : NeoActivity
    {
        int siteId;
        /// <summary>
        /// Message type filter from the "type" extra. The default of -1 means all types, and a
        /// value of 0 also switches the title to the incidents heading.
        /// </summary>
        int type;
        /// <summary>
        /// Shared by reference with the adapter, so Clear and Insert here change what the list view
        /// shows once the adapter is notified.
        /// </summary>
        List<Message> messages;
        ListView messagesList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.siteId = this.Intent.GetIntExtra("siteId", 0);
            this.type = this.Intent.GetIntExtra("type", -1);

            this.ActionBar.SetHomeButtonEnabled(true);
            this.ActionBar.SetDisplayHomeAsUpEnabled(true);

            this.SetContentView(Resource.Layout.MessagesActivity);

            if (this.type == 0)
                this.Title = GetString(Resource.String.incidents_activity_title);
        }

        protected override void OnStart()
        {
            base.OnStart();

            this.messagesList = this.FindViewById<ListView>(Resource.Id.messagesActvity_messagesList);

            // Runs on every start, so returning to the screen reloads the messages from the
            // database and builds a new adapter over them.
            this.messages = Database.Instance.GetMessages(this.siteId, this.type).ToList();

            this.messagesList.Adapter = new MessagesAdapter(this, this.messages);
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.MessagesActivityMenu, menu);
            return base.OnCreateOptionsMenu(menu);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    {
                        this.Finish();
                        return true;
                    }
                case Resource.Id.eventsActivityMenu_DeleteAllItem:
                    {
                        // Deletion happens only in the positive-button callback. The in-memory
                        // list is cleared as well, so the view empties without a reload.
                        new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.activity_deleteButton), (sender, args) =>
                            {
                                Database.Instance.DeleteSiteMessages(Con.Site.Id, this.type);
                                this.messages.Clear();
                                (this.messagesList.Adapter as MessagesAdapter).NotifyDataSetChanged();
                            }).SetNegativeButton(GetString(Resource.String.activity_cancelButton), (sender, args) =>
                            {
                                // User pressed no 
                            }).SetMessage(GetString(Resource.String.activity_deleteMessagesPrompt)).SetTitle(this.Title).Show();
                        return true;
                    }
            }

            return base.OnOptionsItemSelected(item);
        }
        /// <summary>
        /// Any connection close ends this screen after the base handling.
        /// </summary>
        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);
            this.Finish();
        }
        protected override void OnMessage(Site site, Message message)
        {
            base.OnMessage(site, message);

            // The list change and the redraw are posted to the UI thread, where the list view
            // reads the list.
            this.RunOnUiThread(() =>
            {
                // A message is kept only when no filter is set (-1) or its Type matches. It goes
                // to index 0 so the newest appears first, and the redraw happens either way.
                if (this.type == -1 || message.Type == this.type)
                    this.messages.Insert(0, message);

                (this.messagesList.Adapter as MessagesAdapter).NotifyDataSetChanged();
            });
        }
    }

    /// <summary>
    /// Binds message rows for the list view. It reads the caller's List directly rather than a
    /// copy, so the owner must call NotifyDataSetChanged after changing it.
    /// </summary>
    public class MessagesAdapter : BaseAdapter<Message>
    {
        List<Message> messages;
        Activity context;
        public MessagesAdapter(Activity context, List<Message> messages)
        {
            this.context = context;
            this.messages = messages;
        }
        public override long GetItemId(int position)
        {
            // The row position doubles as the id, so ids shift when messages are inserted at the
            // top.
            return position;
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            // A recycled convertView is reused and its fields are overwritten below. A new row is
            // inflated only when none is given.
            if (view == null)
                view = this.context.LayoutInflater.Inflate(Resource.Layout.MessagesItem, null);

            view.FindViewById<TextView>(Resource.Id.messagesItem_textText).Text = this.messages[position].Text;

            TextView typeText = view.FindViewById<TextView>(Resource.Id.messagesItem_typeText);
            // The type field gets its colour from the message type: 0 red, 1 purple, 2 green, 3
            // orange, 4 white, and gray for anything else.
            switch (this.messages[position].Type)
            {
                case 0: typeText.SetTextColor(Android.Graphics.Color.Red); break;
                case 1: typeText.SetTextColor(Android.Graphics.Color.Purple); break;
                case 3: typeText.SetTextColor(Android.Graphics.Color.Orange); break;
                case 2: typeText.SetTextColor(Android.Graphics.Color.Green); break;
                case 4: typeText.SetTextColor(Android.Graphics.Color.White); break;
                default: typeText.SetTextColor(Android.Graphics.Color.Gray); break;
            }

            // The same coloured field then receives the timestamp as year-month-day with 24-hour
            // time, so the colour is what marks the type.
            view.FindViewById<TextView>(Resource.Id.messagesItem_typeText).Text = messages[position].Time.ToString("yyyy-MM-dd HH:mm");

            TextView channelText = view.FindViewById<TextView>(Resource.Id.messagesItem_channelText);
            // Channels 0 to 3 map to the labels Apk, Push, Email and SMS. Other values set no
            // text.
            switch (this.messages[position].Channel)
            {
                case 0: channelText.Text = "Apk"; break;
                case 1: channelText.Text = "Push"; break;
                case 2: channelText.Text = "Email"; break;
                case 3: channelText.Text = "SMS"; break;
            }

            return view;
        }

        public override int Count
        {
            get { return messages.Count; }
        }
        public override Message this[int position]
        {
            get { return messages[position]; }
        }

    }
}
