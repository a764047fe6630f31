/*
 * Switches a chosen group of device outputs on in one command when tapped from a menu host, after
 * a code dialog if the item requires a code. OutputsClick reads the connection's last status and
 * config and builds one character per output. Each output is written as '1' only if it is selected
 * in the item's OutputSet, is controllable, and lies in a zone the current access allows; the rest
 * stay 'x'. The string is passed to Con.SetOutputs in one call, and any exception is logged to the
 * database. In a settings host, a tap calls ChangeIcons.
 */
using DraviNor.Model;
using System;
using System.Text;
using Android.Content;
using Android.Hardware.Biometrics;
using Android.Views;
using Android.Widget;
using Plugin.InAppBilling;
using DraviNor.Droid.Views;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    /// <summary>
    /// Выходы
    /// </summary>
    public class OutputGroupOnWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_type_groupon);
        /// <summary>
        /// Same three-value layout as the single Resource.Drawable triple of the other widgets,
        /// with many entries in a different order from the group-off list.
        /// </summary>
        public override (int, int, int)[] Icons => new[]
        {
            (2131231293, 2131231294, 2131231295),
            (2131231290, 2131231291, 2131231292),
            (2131231050, 2131231051, 2131231052),
            (2131231113, 2131231114, 2131231115),
            (2131231105, 2131231106, 2131231107),
            (2131231108, 2131231110, 2131231111),
            (2131230990, 2131230991, 2131230992),
            (2131231601, 2131231602, 2131231603),
            (2131231592, 2131231593, 2131231594),
            (2131231610, 2131231611, 2131231612),
            (2131231613, 2131231614, 2131231618),
            (2131231615, 2131231616, 2131231617),
            (2131231030, 2131231031, 2131231038),
            (2131231032, 2131231033, 2131231034),
            (2131231035, 2131231036, 2131231037),
            (2131230910, 2131230911, 2131230912),
            (2131231415, 2131231416, 2131231417),
            (2131231418, 2131231419, 2131231420),
            (2131231518, 2131231525, 2131231526),
            (2131231519, 2131231520, 2131231521),
            (2131231522, 2131231523, 2131231524),
            (2131231527, 2131231534, 2131231535),
            (2131231528, 2131231529, 2131231530),
            (2131231531, 2131231532, 2131231533),
            (2131231268, 2131231269, 2131231270),
            (2131231285, 2131231286, 2131231287),
            (2131231053, 2131231054, 2131231055),
            (2131231056, 2131231057, 2131231058),
            (2131231621, 2131231622, 2131231623),
            (2131231624, 2131231625, 2131231626),
            (2131231020, 2131231021, 2131231022),
            (2131231023, 2131231024, 2131231025),
            (2131231265, 2131231272, 2131231279),
            (2131231281, 2131231289, 2131231296),
            (2131231273, 2131231274, 2131231275),
            (2131231276, 2131231277, 2131231278),
            (2131231047, 2131231048, 2131231049),
            (2131230980, 2131230981, 2131230982),
            (2131231137, 2131231138, 2131231139),
            (2131231355, 2131231356, 2131231357),
            (2131231471, 2131231472, 2131231473),
            (2131231026, 2131231027, 2131231028),
            (2131231400, 2131231401, 2131231402),
            (2131231406, 2131231407, 2131231408),
            (2131231409, 2131231410, 2131231411),
            (2131231403, 2131231404, 2131231405),
            (2131231325, 2131231326, 2131231327),
            (2131230840, 2131230843, 2131230844),
            (2131231598, 2131231599, 2131231600),
            (2131231095, 2131231096, 2131231097),
            (2131231092, 2131231093, 2131231094),
            (2131231421, 2131231422, 2131231423),
            (2131231412, 2131231413, 2131231414),
            (2131231322, 2131231323, 2131231324),
            (2131231319, 2131231320, 2131231321),
            (2131231435, 2131231436, 2131231437),
            (2131231430, 2131231431, 2131231432),
            (2131231433, 2131231434, 2131231438),
            (2131230904, 2131230905, 2131230906),
            (2131230899, 2131230900, 2131230901),
            (2131230902, 2131230903, 2131230907),
            (2131231173, 2131231174, 2131231175),
            (2131231168, 2131231169, 2131231170),
            (2131231171, 2131231172, 2131231176),
            (2131230896, 2131230897, 2131230898),
            (2131230908, 2131230909, 2131230913),
            (2131231032, 2131231033, 2131231034),
            (2131231035, 2131231036, 2131231037),
            (2131231129, 2131231130, 2131231131),
            (2131231127, 2131231128, 2131231132),
            (2131231133, 2131231134, 2131231135)
        };

        public OutputGroupOnWidget(Context context, Model.Beans.MenuItem item) : base(context, item)
        {
        }

        /// <summary>
        /// Нажатие кнопки
        /// </summary>
        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu)
            {
                // When a code is required, OutputsClick runs only from the dialog's OnSuccess
                // callback; without a success call no command is sent, and the dialog is held in
                // the base-class codeDialog field.
                if (Item.CodeRequired)
                {
                    codeDialog = new CodeDialog(Context)
                    {
                        OnlyCurrentUser = true,
                        OnSuccess = (codeNo, zone1, zone2, zone3, zone4, code) =>
                        {
                            if (codeNo <= 31)
                                OutputsClick();
                            else
                                OutputsClick();
                        }
                    };
                    codeDialog.Show();
                }
                else
                    OutputsClick();
            }
            else if (Ctx is IWidgetSettings)
            {
                ChangeIcons();
            }
        }

        private void OutputsClick()
                {
            try
            {
                // Status supplies NoControl per output and config supplies zone membership, so a
                // tap sends nothing until both have arrived.
                if (Con.LastStatus != null &&
                    Con.LastConfig != null)
                {
                    _ = Context;
                    // Decides the command length: 48 positions for Neo64 and 32 for other types;
                    // each index is read from Outputs and the ZoneNOutputs arrays, and a shorter
                    // array throws into the catch below.
                    bool isNeo64 = Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;
                    StringBuilder stringBuilder = new StringBuilder();
                    // Every position starts as 'x', and outputs not chosen below keep it.
                    stringBuilder.Insert(0, "x", isNeo64 ? 48 : 32);
                    for (int i = 0; i < (isNeo64 ? 48 : 32); ++i)
                    {
                        bool noControl = Con.LastStatus.Outputs[i].NoControl;
                        int num;
                        // num is 1 when no zone both holds output i and is allowed by Con.Access;
                        // a single matching zone gives 0, e.g. output in zones 1 and 3 with only
                        // IsZone3 true.
                        if ((!Con.LastConfig.Zone1Outputs[i] ||
                              !Con.Access.IsZone1) &&
                            (!Con.LastConfig.Zone2Outputs[i] ||
                             !Con.Access.IsZone2) &&
                            (!Con.LastConfig.Zone3Outputs[i] ||
                             !Con.Access.IsZone3) &&
                            (!Con.LastConfig.Zone4Outputs[i] ||
                             !Con.Access.IsZone4))
                            num = 1;
                        else
                            num = 0;
                        var setOutputs = num != 0;
                        // For example, on a 32-output device with output 5 controllable, reachable
                        // and selected, the string has '1' at index 5 and 'x' in all other
                        // positions.
                        if (!noControl &&
                            !setOutputs &&
                            Item.OutputSet.Get(i))
                            stringBuilder[i] = '1';
                }

                    // The whole group is sent as one command.
                    Con.SetOutputs(stringBuilder.ToString());
            }
        }
            catch (Exception ex)
            {
                // The error is logged under this place name and not rethrown.
                Model.Database.Instance.SaveLogItem(new LogItem
                {
                    Place = "OutputGroupOnWidget.OutputsClick",
                    Message = ex.Message,
                    Type = LogItem.TYPE_ERROR,
                    Time = DateTime.Now
                });
            }
        }
    }
}
