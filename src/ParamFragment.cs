/*
 * Shows four settings as radio groups (notifications, tips, adding events and the sort order of
 * contents) and keeps them in one JSON setting named "params". OnCreateView inflates the layout,
 * finds the views and wires every group to one change handler. LoadParams then reads the stored
 * JSON and checks the matching buttons, and only after that is isReady set. From then on, any
 * change in any group calls SaveParams, which reads all four groups back from the button labels,
 * overwrites the whole setting and shows a confirmation toast.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;

namespace MivaTec
{
    public class ParamFragment : Fragment
    {
        private Context context;
        private TGProgressDialog progressDialog;
        private RadioGroup radioNotifs;
        private RadioGroup radioTips;
        private RadioGroup radioSort;
        private RadioGroup radioAddEvent;
        private RadioButton radioNotifsYes;
        private RadioButton radioNotifsNo;
        private RadioButton radioTipsYes;
        private RadioButton radioTipsNo;
        private RadioButton radioSortDate;
        private RadioButton radioSortLocation;
        private RadioButton radioSortName;
        private RadioButton radioSortRate;
        private RadioButton radioAddEventYes;
        private RadioButton radioAddEventNo;
        private View rView;
        /// <summary>
        /// Stays false while LoadParams checks the stored buttons, so those programmatic Check
        /// calls raise CheckedChange without saving; it is set true at the end of OnCreateView.
        /// </summary>
        private bool isReady;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            context = this.Activity;
            progressDialog = TGProgressDialog.ctor(
                context,
                "Chargement..."
            );
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
           Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.fragmentParamLayout, container, false);
            LoadComponents(rootView);
            // LoadParams must run after LoadComponents, which assigns the groups it checks, and
            // before isReady is set, or each Check would save and show a toast.
            LoadParams();
            rView = rootView;
            isReady = true;
            return rootView;
        }

        private void LoadComponents(View rootView)
        {
            radioNotifs = rootView.FindViewById<RadioGroup>(Resource.Id.radioNotifs);
            // All four groups share OnCheckedChange, so a change in any one of them saves all four
            // values together.
            radioNotifs.CheckedChange += OnCheckedChange;
            radioTips = rootView.FindViewById<RadioGroup>(Resource.Id.radioTips);
            radioTips.CheckedChange += OnCheckedChange;
            radioSort = rootView.FindViewById<RadioGroup>(Resource.Id.radioSort);
            radioSort.CheckedChange += OnCheckedChange;
            radioAddEvent = rootView.FindViewById<RadioGroup>(Resource.Id.radioAddEvent);
            radioAddEvent.CheckedChange += OnCheckedChange;

            radioNotifsYes = rootView.FindViewById<RadioButton>(Resource.Id.radioNotifsYes);
            radioNotifsNo = rootView.FindViewById<RadioButton>(Resource.Id.radioNotifsNo);
            radioTipsYes = rootView.FindViewById<RadioButton>(Resource.Id.radioTipsYes);
            radioTipsNo = rootView.FindViewById<RadioButton>(Resource.Id.radioTipsNo);


            radioSortDate = rootView.FindViewById<RadioButton>(Resource.Id.radioSortDate);
            radioSortLocation = rootView.FindViewById<RadioButton>(Resource.Id.radioSortLocation);
            radioSortName = rootView.FindViewById<RadioButton>(Resource.Id.radioSortName);
            radioSortRate = rootView.FindViewById<RadioButton>(Resource.Id.radioSortRate);
            radioAddEventYes = rootView.FindViewById<RadioButton>(Resource.Id.radioAddEventYes);
            radioAddEventNo = rootView.FindViewById<RadioButton>(Resource.Id.radioAddEventNo);

        }

        private void OnCheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            if (isReady)
            {
                this.SaveParams();
            }
        }


        /// <summary>
        /// Starts from the defaults (all three flags on, sort by location) and lets the stored JSON
        /// override them. A flag turns off only when its value is exactly the string "false"; a
        /// missing key or any other value keeps it on. A "contentsSorting" value other than the
        /// four known ones keeps "location".
        /// </summary>
        private void LoadParams()
        {
            string paramString = Utils.GetSetting("params");
            bool isNotif = true;
            bool isTips = true;
            bool isAddEvent = true;
            string sort = "location";
            if (!string.IsNullOrEmpty(paramString))
            {
                // The stored JSON is read as a flat string-to-string map, the same shape
                // SaveParams writes.
                var paramJ = JsonConvert.DeserializeObject<Dictionary<string, string>>(paramString);
                if (paramJ.ContainsKey("isNotif") && paramJ["isNotif"] == "false")
                {
                    isNotif = false;
                }
                if (paramJ.ContainsKey("isTips") && paramJ["isTips"] == "false")
                {
                    isTips = false;
                }
                if (paramJ.ContainsKey("contentsSorting"))
                {
                    if (paramJ["contentsSorting"] == "location")
                    {
                        sort = "location";
                    }
                    else if (paramJ["contentsSorting"] == "date")
                    {
                        sort = "date";
                    }
                    else if (paramJ["contentsSorting"] == "note")
                    {
                        sort = "note";
                    }
                    else if (paramJ["contentsSorting"] == "title")
                    {
                        sort = "title";
                    }
                }
                if (paramJ.ContainsKey("isAddEvent") && paramJ["isAddEvent"] == "false")
                {
                    isAddEvent = false;
                }
            }

            if (isNotif)
            {
                radioNotifs.Check(Resource.Id.radioNotifsYes);
            }
            else
            {
                radioNotifs.Check(Resource.Id.radioNotifsNo);
            }

            if (isTips)
            {
                radioTips.Check(Resource.Id.radioTipsYes);
            }
            else
            {
                radioTips.Check(Resource.Id.radioTipsNo);
            }

            // Stored sort keys differ from the button names: "note" checks the rate button and
            // "title" the name button. Example: {"isNotif":"false","contentsSorting":"note"}
            // checks Notifs No, Tips Yes, Sort by rate and AddEvent Yes.
            if (sort == "location")
            {
                radioSort.Check(Resource.Id.radioSortLocation);
            }
            if (sort == "date")
            {
               radioSort.Check(Resource.Id.radioSortDate);
            }
            if (sort == "note")
            {
                radioSort.Check(Resource.Id.radioSortRate);
            }
            if (sort == "title")
            {
                radioSort.Check(Resource.Id.radioSortName);
            }

            if (isAddEvent)
            {
                radioAddEvent.Check(Resource.Id.radioAddEventYes);
            }
            else
            {
                radioAddEvent.Check(Resource.Id.radioAddEventNo);
            }
        }

        /// <summary>
        /// Rebuilds all four values from the checked buttons' visible text rather than their ids. A
        /// yes/no group yields "true" only when the checked label is "Oui", and "false" for
        /// anything else. The sort label is mapped back to the key LoadParams expects; a label
        /// matching none of the four is stored as its own text.
        /// </summary>
        private void SaveParams ()
        {
            int checkedModeRadioButtonId = radioNotifs.CheckedRadioButtonId;
            string notifType = ((TextView)(RadioButton)rView.FindViewById(checkedModeRadioButtonId)).Text == "Oui" ? "true" : "false";
            checkedModeRadioButtonId = radioTips.CheckedRadioButtonId;
            string tipsType = ((TextView)(RadioButton)rView.FindViewById(checkedModeRadioButtonId)).Text == "Oui" ? "true" : "false";
            checkedModeRadioButtonId = radioAddEvent.CheckedRadioButtonId;
            string addEventType = ((TextView)(RadioButton)rView.FindViewById(checkedModeRadioButtonId)).Text == "Oui" ? "true" : "false";

            checkedModeRadioButtonId = radioSort.CheckedRadioButtonId;

            string sort = ((TextView)(RadioButton)rView.FindViewById(checkedModeRadioButtonId)).Text;
            if (sort == "Par proximité")
            {
                sort = "location";
            }
            else if (sort == "Par date")
            {
                sort = "date";
            }
            else if (sort == "Par note")
            {
                sort = "note";
            }
            else if (sort == "Par nom")
            {
                sort = "title";
            }

            // Every save writes all four keys, so the stored JSON always holds a complete set.
            var paramValue = new Dictionary<string, string>()
            {
                {"isNotif", notifType},
                {"isTips", tipsType},
                {"isAddEvent", addEventType},
                {"contentsSorting", sort}
            };
            string paramJson = JsonConvert.SerializeObject(paramValue);
            Utils.SaveSetting("params", paramJson);
     
            // The toast appears after every single change, since each change saves.
            Toast.MakeText(context, "Les paramètres ont bien été enregistrés", ToastLength.Long).Show();
        }
    }
}
