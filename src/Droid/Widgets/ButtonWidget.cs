/*
 * Base for tile widgets that draw one square image button with a name label beneath it and turn
 * raw touch events into a click, a long click or a drag. The constructor sizes both views from the
 * item's cell size and grid density, sets the resting icon, then wires the touch handler. A press
 * shows the pressed drawable through SetClickIcon, and release paths restore the resting one
 * through SetIcon before OnClick or OnLongClick run. Subclasses supply Icons and OnClick.
 * ChangeIcons steps through Icons and saves the choice with the item.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using DraviNor.Droid.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;
using static Android.Views.View;

namespace DraviNor.Droid.Widgets
{
    public abstract class ButtonWidget : MenuItemWidget
    {
        protected ImageButton button;
        protected TextView name;
        /// <summary>
        /// Set by any Move event between Down and Up. On its own it does not cancel a click; the
        /// distance check on Up decides.
        /// </summary>
        protected bool isMove;
        protected float xPos;
        protected float yPos;
        protected long lastClickTime;
        protected CodeDialog codeDialog;
        protected Android.App.ProgressDialog progress;

        protected int ImageSize
        {
            get
            {
                // Denser grids give the image a larger share of the cell. With a 200x160 cell and
                // a 4x4 grid (16 cells, more than 12) the image is 160 * 0.8 = 128 px; with 3x3 it
                // is 120 px.
                if ((Item.RowCount * Item.ColumnCount) > 12)
                {
                    return (int)(Math.Min(Item.WidgetWidth, Item.WidgetHeight) * 0.8);
                }
                else
                {
                    return (int)(Math.Min(Item.WidgetWidth, Item.WidgetHeight) * 0.75);
                }
            }
        }

        /// <summary>
        /// Sized for an image drawn inside the button, for example 96 px for a 128 px button.
        /// ImageInnerSizeSmall gives 70 px for the same button.
        /// </summary>
        protected virtual int ImageInnerSize
        {
            get
            {
                return (int)(ImageSize * 0.75);
            }
        }

        protected int ImageInnerSizeSmall
        {
            get
            {
                return (int)(ImageSize * 0.55);
            }
        }

        protected int NameTextSize
        {
            get
            {
                // The label shrinks as the grid holds more cells, with three steps (more than 12,
                // more than 6, up to 6) and larger values on tablets.
                if (Util.IsTablet(Ctx))
                {
                    if ((Item.RowCount * Item.ColumnCount) > 12)
                    {
                        return 11;
                    }
                    else if ((Item.RowCount * Item.ColumnCount) > 6)
                    {
                        return 16;
                    }
                    else
                    {
                        return 20;
                    }
                }
                else
                {
                    if ((Item.RowCount * Item.ColumnCount) > 12)
                    {
                        return 7;
                    }
                    else if ((Item.RowCount * Item.ColumnCount) > 6)
                    {
                        return 10;
                    }
                    else
                    {
                        return 13;
                    }
                }
            }
        }

        /// <summary>
        /// Each tuple is a resting, pressed and third drawable. Item.Image selects the tuple by
        /// index.
        /// </summary>
        public virtual (int, int, int)[] Icons =>
            new (int, int, int)[]
            {
                (Resource.Drawable.icon_button_state_0, Resource.Drawable.icon_button_click_state_0, Resource.Drawable.icon_button_disabled),
            };

        /// <summary>
        /// Distance in pixels, on either axis, that a finger must travel before a release counts as
        /// a drag rather than a press.
        /// </summary>
        protected float moveThreshold = 60;
        protected DateTime downClick = DateTime.Now;

        public ButtonWidget(Context context, MenuItem item) : base(context, item)
        {
            FrameLayout.LayoutParams layoutParams1 = new FrameLayout.LayoutParams(ImageSize, ImageSize)
            {
                Gravity = GravityFlags.Center
            };
            button = new ImageButton(context)
            {
                LayoutParameters = layoutParams1,
                Visibility = ViewStates.Visible,
                SoundEffectsEnabled = true
            };

            // The resting icon is set before the button is added. This virtual call runs before
            // any subclass constructor body.
            SetIcon();

            AddView(button);

            FrameLayout.LayoutParams layoutParams2 = new FrameLayout.LayoutParams(-1, -2);
            // Places the label's top just below the centred button. For a 160 px high cell and a
            // 128 px image this is (160 + 128) / 2 = 144 px, pulled up by 3 dp.
            layoutParams2.SetMargins(0, ((Item.WidgetHeight + ImageSize) / 2) - Util.DpiToPixels(Ctx, 3), 0, 0);
            name = new TextView(context)
            {
                LayoutParameters = layoutParams2,
                Visibility = ViewStates.Visible,
                Text = item.Name,
                TextSize = NameTextSize
            };
            name.SetTextColor(Android.Graphics.Color.White);
            name.Gravity = GravityFlags.Center;
            AddView(name);

            button.Touch += (object sender, View.TouchEventArgs args) =>
            {
                try
                {
                    switch (args.Event.Action)
                    {
                        case MotionEventActions.Move:
                            isMove = true;
                            break;
                        // Records the start point and time that the Up case measures against, and
                        // gives the pressed feedback at once.
                        case MotionEventActions.Down:
                            isMove = false;
                            downClick = DateTime.Now;
                            xPos = args.Event.GetX();
                            yPos = args.Event.GetY();
                            button.PlaySoundEffect(SoundEffects.Click);
                            SetClickIcon();
                            break;
                        case MotionEventActions.Up:
                            // Only a release that moved 60 px or more on an axis counts as a drag.
                            // Smaller jitter still falls through to click handling.
                            if ((isMove && (Math.Abs(args.Event.GetX() - xPos) >= moveThreshold || Math.Abs(args.Event.GetY() - yPos) >= moveThreshold)))
                            {
                                SetIcon();
                            }
                            else if (!ShowWidgetEditing(() => SetIcon()))
                            {
                                // A press shorter than one second is a click: down at 0 ms and up
                                // at 400 ms calls OnClick, while holding for 1000 ms or longer
                                // calls OnLongClick.
                                if (downClick > DateTime.Now.AddMilliseconds(-1000))
                                {
                                    SetIcon();
                                    OnClick();
                                }
                                else
                                {
                                    SetIcon();
                                    OnLongClick();
                                }
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Any exception during touch handling still restores the resting icon before
                    // OnError is called, so the button does not stay in its pressed look.
                    SetIcon();
                    OnError(e);
                }
            };
        }

        protected abstract void OnClick();

        protected virtual void OnLongClick()
        {
        }

        /// <summary>
        /// Returns the resting drawable of the tuple that Item.Image selects, or tuple 0 when Image
        /// is null.
        /// </summary>
        public virtual int GetIcon()
        {
            if (Item.Image != null)
            {
                int selected = System.Convert.ToInt32(Item.Image);
                return Icons[selected].Item1;
            }
            else
                return Icons[0].Item1;
        }

        /// <summary>
        /// An index beyond the array falls back to tuple 0. For example, with two icons and Image
        /// "3", Icons[0] is used.
        /// </summary>
        protected virtual void SetIcon()
        {
            if (Item.Image != null)
            {
                int selected = System.Convert.ToInt32(Item.Image);
                if (Icons.Length > selected)
                    button.SetBackgroundResource(Icons[selected].Item1);
                else
                    button.SetBackgroundResource(Icons[0].Item1);
            }
            else
                button.SetBackgroundResource(Icons[0].Item1);
        }

        protected virtual void SetClickIcon()
        {
            if (Item.Image != null)
            {
                int selected = System.Convert.ToInt32(Item.Image);
                if (Icons.Length > selected)
                    button.SetBackgroundResource(Icons[selected].Item2);
                else
                    button.SetBackgroundResource(Icons[0].Item2);
            }
            else
                button.SetBackgroundResource(Icons[0].Item2);
        }

        /// <summary>
        /// Advances Item.Image to the next tuple and wraps to 0 after the last, treating a null
        /// Image as 0. It saves the item through Database before repainting. With two icons, null
        /// becomes "1" and "1" becomes "0"; with one icon every call stores "0".
        /// </summary>
        protected void ChangeIcons()
        {
            if (Item.Image != null)
            {
                int selected = System.Convert.ToInt32(Item.Image);
                if (Icons.Length > (selected + 1))
                {
                    Item.Image = (selected + 1).ToString();
                    Database.Instance.SaveMenuItem(Item);
                    button.SetBackgroundResource(Icons[selected + 1].Item1);
                }
                else
                {
                    Item.Image = 0.ToString();
                    Database.Instance.SaveMenuItem(Item);
                    button.SetBackgroundResource(Icons[0].Item1);
                }
            }
            else
            {
                if (Icons.Length > 1)
                {
                    Item.Image = 1.ToString();
                    Database.Instance.SaveMenuItem(Item);
                    button.SetBackgroundResource(Icons[1].Item1);
                }
                else
                {
                    Item.Image = 0.ToString();
                    Database.Instance.SaveMenuItem(Item);
                    button.SetBackgroundResource(Icons[0].Item1);
                }
            }
        }
    }
}
