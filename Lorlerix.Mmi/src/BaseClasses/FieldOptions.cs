/*
 * Holds a list of option strings plus a cursor into it, for a field that cycles through choices.
 * The constructor copies the array into a list and starts the cursor at 0. NextSelection and
 * PreviousSelection move the cursor with wraparound, while StartEdit saves the cursor so Rollback
 * can restore it after a cancelled edit. SelectedOption and the indexer read and replace entries
 * in place, so setting SelectedOption changes the stored text, not the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Lorlerix.Mmi.BaseClasses
{
    /// <summary>
    /// Field Options Class.
    /// </summary>
    public class FieldOptions
    {
        #region IAPI 9.0 Members
        private List<string> options;
        /// <summary>
        /// Position into options. SelectedIndex sets it without a range check, so SelectedOption
        /// throws if it lies outside 0..Count-1.
        /// </summary>
        private int selectedIndex;
     
        /// <summary>
        /// Cursor saved by StartEdit and restored by Rollback. If StartEdit was never called,
        /// Rollback returns the cursor to 0.
        /// </summary>
        private int originalSelectedIndex;
        #endregion
       
        /// <summary>
        /// Field Options Constructor
        /// </summary>
        public FieldOptions(string[] options)
        {
            selectedIndex = 0;
            this.options = new List<string>();
            foreach (string option in options)
            {
                this.options.Add(option);
            }
        }

        /// <summary>
        /// Selected Index
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                selectedIndex = value;
            }
        }

        /// <summary>
        /// Selected Option
        /// </summary>
        public string SelectedOption
        {
            get
            {
                return options[selectedIndex];
            }
            set
            {
                options[selectedIndex] = value;
            }
        }

        /// <summary>
        /// Start the Edit Process
        /// </summary>
        public void StartEdit()
        {
            originalSelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Rollback Method
        /// </summary>
        public void Rollback()
        {
            selectedIndex = originalSelectedIndex;
        }

        /// <summary>
        /// Count Method
        /// </summary>
        public int Count
        {
            get
            {
                return options.Count;
            }
        }

        /// <summary>
        /// Item Indexer
        /// </summary>
        public string this[int i]
        {
            get { return options[i]; }
            set { options[i] = value; }
        }
    
        /// <summary>
        /// Next Selection
        /// </summary>
        public void NextSelection()
        {
            // Wraps past the end: with 3 options, index 2 becomes 3, which equals Count, and
            // resets to 0.
            selectedIndex++;
            if (selectedIndex == options.Count)
                selectedIndex = 0;
        }

        /// <summary>
        /// Previous Selection
        /// </summary>
        public void PreviousSelection()
        {
            // Wraps before the start: index 0 becomes -1 and then Count-1, for example 2 with
            // three options.
            selectedIndex--;
            if (selectedIndex < 0)
                selectedIndex = options.Count - 1;
        }

        /// <summary>
        /// Index Of
        /// </summary>
        public int IndexOf(object item)
        {
            // Looks up the item by its ToString text. An unmatched item yields 0, so a miss
            // selects the first option.
            int idx = options.IndexOf(item.ToString());
         
            if (idx < 0)
                idx = 0;

            return idx;
        }
    }
}
