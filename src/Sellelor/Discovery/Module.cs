using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Sellelor.Discovery
{
    /// <summary>
    /// One discovered module; it compares by chassis, then slot, and can be saved with
    /// XmlSerializer.
    /// </summary>
    public class Module : INotifyPropertyChanged, IComparable
    {
        public string ResourceName
        {
            get
            {
                return mResourceName;
            }
            set
            {
                mResourceName = value;
            }
        }

        public string ChassisNo { get; set; }

        public string SlotNo
        {
            get
            {
                return mSlotNo;
            }
            set
            {
                mSlotNo = value;
            }
        }

        public string Model
        {
            get
            {
                return mModel;
            }
            set
            {
                mModel = value;
            }
        }

        public string Description
        {
            get
            {
                return mDescription;
            }
            set
            {
                mDescription = value;
            }
        }

        public List<string> Alias
        {
            get
            {
                return mAlias;
            }
            set
            {
                mAlias = value;
            }
        }

        /// <summary>
        /// Several aliases are joined one per line with CRLF.
        /// </summary>
        public string AliasString
        {
            get
            {
                string text = "";
                // A null Alias, as when it is set to null, throws here.
                if (mAlias.Count > 0)
                {
                    text = string.Join("\r\n", mAlias.ToArray());
                }
                return text;
            }
        }

        /// <summary>
        /// Example: alias "3" and model "M9410A" give "3 - M9410A"; with neither set the result is
        /// empty.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(mModel) && mAlias.Count == 0)
                {
                    return "";
                }
                else
                {
                    System.Text.StringBuilder name = new System.Text.StringBuilder();
                    if (mAlias.Count > 0)
                    {
                        name.Append(AliasString);
                    }
                    if (!string.IsNullOrEmpty(mModel))
                    {
                        if(name.Length > 0)
                        {
                            name.Append(" - ");
                        }
                        name.Append(mModel);
                    }
                    return name.ToString();
                }
            }
        }

        /// <summary>
        /// The Display* properties add padding only when there is text, so empty fields take no
        /// room.
        /// </summary>
        public string DisplayAlias
        {
            get
            {
                string text = AliasString;
                if (!string.IsNullOrEmpty(text))
                {
                    return text + DYNAMIC_PADDING;
                }
                return string.Empty;
            }
        }

        public string DisplayChassis
        {
            get
            {
                string text = ChassisNo;
                if (!string.IsNullOrEmpty(text))
                {
                    return text + DYNAMIC_PADDING;
                }
                return string.Empty;
            }
        }

        public string DisplaySlot
        {
            get
            {
                string text = SlotNo;
                if (!string.IsNullOrEmpty(text))
                {
                    return text + DYNAMIC_PADDING;
                }
                return string.Empty;
            }
        }

        public string DisplayModel
        {
            get
            {
                string text = Model;
                if (!string.IsNullOrEmpty(text))
                {
                    return text + DYNAMIC_PADDING;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Falls back to the resource name when there is no description.
        /// </summary>
        public string DisplayDetails
        {
            get
            {
                if (!string.IsNullOrEmpty(mDescription))
                {
                    return mDescription;
                }
                return mResourceName;
            }
        }

        // GUI bindings
        public bool IsSelected
        {
            get
            {
                return mIsSelected;
            }
            set
            {
                mIsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public List<string> Options { get; set; }

        public bool? Simulate { get; set; }

        // constructor
        public Module()
        {
            mResourceName = "";
            mModel = "";
            mDescription = "";
            mAlias = new List<string>();
            mSlotNo = "";
            ChassisNo = "";

            Options = new List<string>();
            Simulate = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Compares numerically when both sides parse as integers, so "10" sorts after "9";
        /// otherwise it uses case-insensitive text order.
        /// </summary>
        public int CompareTo(object obj)
        {
            Module other = obj as Module;
            // Throws on null or on a type other than Module, so a mixed list cannot be sorted.
            if (other == null)
                throw new ArgumentException(string.Format("Cannot compare Module to {0}", (obj == null ? null : obj.GetType().Name)));

            int thisVal, otherVal;
            int result;
            if (int.TryParse(ChassisNo, out thisVal) && int.TryParse(other.ChassisNo, out otherVal))
                result = thisVal.CompareTo(otherVal);
            else
                result = String.Compare(ChassisNo, other.ChassisNo, StringComparison.InvariantCultureIgnoreCase);

            // Slot only decides the order when the chassis values are equal.
            if (result == 0)
            {
                if (int.TryParse(SlotNo, out thisVal) && int.TryParse(other.SlotNo, out otherVal))
                    result = thisVal.CompareTo(otherVal);
                else
                    result = String.Compare(SlotNo, other.SlotNo, StringComparison.InvariantCultureIgnoreCase);
            }

            return result;
        }

        private const string DYNAMIC_PADDING = "   "; //Add three spaces between last text and new text

        private string mResourceName;
        private string mSlotNo;
        private string mModel;
        private string mDescription;
        private List<string> mAlias;
        private bool mIsSelected;
    }
}
