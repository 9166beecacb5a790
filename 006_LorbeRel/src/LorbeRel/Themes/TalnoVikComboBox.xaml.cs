/*
 * Wraps a ComboBox with an overlaid prompt text element, forwarding selection, items, display path
 * and text to the inner ComboBox through properties. The constructor hooks the inner
 * SelectionChanged so it is re-raised from this control, with the original
 * SelectionChangedEventArgs as the event data. The prompt is shown while nothing is selected or
 * typed and hidden otherwise, and IsEditable also switches it; whichever handler runs last decides
 * its visibility. TextChanged comes only from the key-up handler, so setting Text in code does not
 * raise it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// Interaction logic for TalnoVikComboBox.xaml
    /// </summary>
    public partial class TalnoVikComboBox : UserControl
    {
        public TalnoVikComboBox()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent because cboComboBox exists only once the XAML
            // has been loaded; without this line SelectionChanged on this control never fires.
            cboComboBox.SelectionChanged += CboComboBox_SelectionChanged;
        }


        public event EventHandler SelectionChanged;
        public event EventHandler TextChanged;

        private void CboComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        #region Public properties

        public string PrompText
        {
            get
            {
                return txtPromptText.Text;
            }
            set
            {
                txtPromptText.Text = value;
            }
        }

        public bool IsEditable
        {
            get { return cboComboBox.IsEditable; }
            set
            {
                // Setting false disables the grid and the ComboBox as a whole and hides the
                // prompt, keeping its layout space, so the control becomes non-interactive rather
                // than merely read-only; the getter reads only cboComboBox.IsEditable.
                grdCombo.IsEnabled = value;
                cboComboBox.IsEditable = value;
                cboComboBox.IsEnabled = value;

                if (value)
                {
                    txtPromptText.Visibility = Visibility.Visible;
                }
                else
                {
                    txtPromptText.Visibility = Visibility.Hidden;
                }

                txtPromptText.IsEnabled = value;
            }
        }

        public int SelectedIndex
        {
            get
            {
                return cboComboBox.SelectedIndex;
            }
            set
            {
                cboComboBox.SelectedIndex = value;
            }
        }

        public object SelectedItem
        {
            get
            {
                return cboComboBox.SelectedItem;
            }
            set
            {
                cboComboBox.SelectedItem = value;
            }
        }

        public IEnumerable ItemsSource
        {
            get
            {
                return cboComboBox.ItemsSource;
            }
            set
            {
                cboComboBox.ItemsSource = value;
            }
        }



        public String DisplayMemberPath
        {
            get
            {
                return cboComboBox.DisplayMemberPath;
            }
            set
            {
                cboComboBox.DisplayMemberPath = value;
            }
        }

        /// <summary>
        /// Read-only view of the inner ItemCollection; once ItemsSource is set, WPF rejects adding
        /// or removing items through it.
        /// </summary>
        public ItemCollection Items
        {
            get
            {
                return cboComboBox.Items;
            }
        }

        public String Text
        {
            get
            {
                return cboComboBox.Text;
            }
            set
            {
                cboComboBox.Text = value;
            }
        }

        #endregion

        private void cboComboBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Decides prompt visibility from the text after each key release, e.g. typing 'a'
            // hides it and deleting back to an empty string shows it again.
            if(cboComboBox.Text.Length > 0)
            {
                txtPromptText.Visibility = Visibility.Hidden;
            }
            else
            {
                txtPromptText.Visibility = Visibility.Visible;
            }

            // Raised on every key release, including keys such as arrows that leave the text
            // unchanged.
            TextChanged?.Invoke(this, EventArgs.Empty);
        }

        private void cboComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so the prompt returns when the
            // selection is cleared.
            if(cboComboBox.SelectedIndex != -1)
            {
                txtPromptText.Visibility = Visibility.Hidden;
            }
            else
            {
                txtPromptText.Visibility = Visibility.Visible;
            }
        }
    }
}
