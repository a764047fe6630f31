/*
 * Builds a generic tappable widget from a menu item: a square ImageButton centred in the widget's
 * cell, with the item's name as white text just below it. Sizes scale with grid density (RowCount
 * × ColumnCount) and with whether the device is a tablet. A touch handler swaps between the item's
 * Image and ClickImage resources. When widget editing does not take over, the handler runs the
 * item's OnClick delegate. OnMessage, OnPhones and OnConfig run the base handling first and then
 * forward to the matching item delegate when one is set.
 */
using Android.Widget;
using Android.Graphics;
using System.Collections.Generic;
using Android.Util;
using Android.Views;
using Android.Content;
using System;
using DraviNor.Model.Beans;
using DraviNor.Model;

namespace DraviNor.Droid.Widgets
{
    public class ConfigurableWidget : MenuItemWidget
    {
        /// <summary>
        /// One tenth of ImageSize; for example, 16 px for a 160 px image.
        /// </summary>
        protected int NamePaddingBottom
        {
            get { return (int)(ImageSize * 0.1); }
        }

        protected int ImageSize
        {
            get {
                // Denser grids take a larger share of the smaller cell side. A 4 × 4 grid (16
                // cells) in a 200 × 300 widget gives (int)(200 × 0.8) = 160. Grids of 12 cells or
                // fewer use 0.75.
                if (Item.RowCount * Item.ColumnCount > 12)
                {
                    return (int)(Math.Min(Item.WidgetWidth, Item.WidgetHeight) * 0.8);
                }
                else if (Item.RowCount * Item.ColumnCount > 6)
                {
                    return (int)(Math.Min(Item.WidgetWidth, Item.WidgetHeight) * 0.75);
                }
                else
                {
                    return (int)(Math.Min(Item.WidgetWidth, Item.WidgetHeight) * 0.75);
                }
            }
        }

        protected int NameTextSize
        {
            get
            {
                // Text shrinks as the grid fills, with larger sizes on tablets; for example, a 3 ×
                // 3 grid (9 cells) gives 16 on a tablet and 10 on a phone.
                if (Util.IsTablet(Ctx))
                {
                    if (Item.RowCount * Item.ColumnCount > 12)
                    {
                        return 11;
                    }
                    else if (Item.RowCount * Item.ColumnCount > 6)
                    {
                        return 16;
                    }
                    else
                    {
                        return 20;
                    }
                } else
                {
                    if (Item.RowCount * Item.ColumnCount > 12)
                    {
                        return 7;
                    }
                    else if (Item.RowCount * Item.ColumnCount > 6)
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
        /// Shared with subclasses, which set its background to reflect their own state.
        /// </summary>
        protected ImageButton button;

        public ConfigurableWidget(Context context, MenuItem item) : base(context, item)
        {
            button = new ImageButton(context)
            {
                LayoutParameters = new FrameLayout.LayoutParams(ImageSize, ImageSize),
                Visibility = ViewStates.Visible,
                SoundEffectsEnabled = true,
            };

            // image is default image
            button.SetBackgroundResource(Convert.ToInt32(item.Image));

            ((button.LayoutParameters as FrameLayout.LayoutParams)).SetMargins(
                (item.WidgetWidth - ImageSize) / 2,
                (item.WidgetHeight - ImageSize) / 2,
                0, 0);

            // Inserted at index 0 so the name label added later draws above it. The margins set
            // just before centre it; for example, (200 − 160) / 2 = 20 px from the left.
            AddView(button, 0);


            // -1 and -2 are the Android MATCH_PARENT and WRAP_CONTENT values, so the label spans
            // the full width and wraps its height.
            FrameLayout.LayoutParams nameTvLayoutParams = new FrameLayout.LayoutParams(
                -1, -2);

            // The label's top sits at the image's bottom edge, (WidgetHeight + ImageSize) / 2,
            // moved up by 3 dp so it tucks slightly under the image.
            nameTvLayoutParams.SetMargins(0, (Item.WidgetHeight + ImageSize) / 2 - Util.DpiToPixels(Ctx, 3), 0, 0);

            TextView name = new TextView(context)
            {
                LayoutParameters = nameTvLayoutParams,
                Visibility = ViewStates.Visible,
                Text = item.Name,
                TextSize = NameTextSize,
            };
            name.SetTextColor(Color.White);
            name.Gravity = GravityFlags.Center;

            AddView(name);
            // On Down the handler shows the pressed image with a click sound. On Up it restores
            // the normal image and, unless ShowWidgetEditing returns true, calls item.OnClick. All
            // other touch actions are ignored.
            button.Touch += (object sender, TouchEventArgs args) =>
            {
                try
                {
                    switch (args.Event.Action)
                    {
                        case MotionEventActions.Down:
                            {
                                {
                                    {
                                        button.PlaySoundEffect(SoundEffects.Click);
                                        button.SetBackgroundResource(Convert.ToInt32(item.ClickImage));
                                    }
                                }
                            }
                            break;
                        case MotionEventActions.Up:
                            {
                                {
                                    // When ShowWidgetEditing returns true it handles the tap
                                    // itself, and the callback passed here restores the normal
                                    // image; only a false result lets the click run.
                                    if (!ShowWidgetEditing(() =>
                                    {
                                        button.SetBackgroundResource(Convert.ToInt32(item.Image));
                                    }))
                                    {
                                        button.SetBackgroundResource(Convert.ToInt32(item.Image));
                                        if (item.OnClick != null)
                                        {
                                            // Failures inside OnClick are reported through OnError
                                            // and leave the button image as already restored,
                                            // unlike failures caught by the outer handler.
                                            try
                                            {
                                                item.OnClick();
                                            }
                                            catch (Exception e)
                                            {
                                                OnError(e);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Any other failure during touch handling switches the button to a fixed
                    // fallback drawable before reporting it.
                    button.SetBackgroundResource(Resource.Drawable.svg_widget_housetouch_phone);
                    OnError(e);
                }
            };
        }

        public override void OnMessage(Site site, Message message)
        {
            // Base handling runs before the item's own delegate; OnPhones and OnConfig below use
            // the same order.
            base.OnMessage(site, message);
            if (Item.OnMessage != null)
            {
                Item.OnMessage(site, message);
            }
        }

        public override void OnPhones(Site site, List<Contact> phones)
        {
            base.OnPhones(site, phones);
            if (Item.OnPhones != null)
            {
                Item.OnPhones(site, phones);
            }
        }

        public override void OnConfig(Site site, Config config)
        {
            base.OnConfig(site, config);
            if (Item.OnConfig != null)
            {
                Item.OnConfig(site, config);
            }
        }
    }
 }
