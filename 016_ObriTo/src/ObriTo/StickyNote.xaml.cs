/*
 * Runs one note window that edits rich text. The constructor builds a header from the name it is
 * given, fills the font-family and font-size pickers, and makes the window its own DataContext so
 * XAML bindings can read isSaveEnabled. Handlers for text and selection changes keep the toolbar's
 * toggles and isSaveEnabled in step with the document. Other handlers apply formatting, save the
 * document as RTF, switch the colour theme, and run a hand-built menu (CustomMenu) that nearly
 * every action hides through DisableCustomMenu. The owner closes the note through the
 * closeStickyNote event and locks or unlocks editing with StopEditing and StartEditing.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ObriTo
{
    public partial class StickyNote : Window, INotifyPropertyChanged
    {
        private bool _isSaveEnabled;
        /// <summary>
        /// Holds the constructor argument exactly as passed, including null, empty or
        /// marker-bearing names that the header logic ignores.
        /// </summary>
        public string StickycomputerName = string.Empty; 
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when the value really changes, so setting the same value
        /// again notifies no binding.
        /// </summary>
        public bool isSaveEnabled { 
            get { return _isSaveEnabled; }
            set
            {
                if (_isSaveEnabled != value)
                {
                    _isSaveEnabled = value;
                    PropertyChanged(this, new PropertyChangedEventArgs("isSaveEnabled"));
                }
            }
        }
        /// <summary>
        /// CloseIcon_MouseDown raises this with a null sender and null args, and the window does
        /// not close itself, so the subscriber must close or hide it.
        /// </summary>
        public EventHandler closeStickyNote;
        public StickyNote(string strcomputerName)
        {
            InitializeComponent();
            // A non-empty name without the "@RPCWeb" marker gives a personal header, for example
            // "PC1" becomes "PC1'" followed by the sNote resource text. Otherwise the generic
            // StickyNote resource text is used.
            if (!string.IsNullOrEmpty(strcomputerName) && !strcomputerName.Contains("@RPCWeb"))
            {
                this.Header.Text = string.Format("{0}'{1}", strcomputerName, ObriTo.Properties.strings.sNote);
            }
            else
            {
                this.Header.Text = ObriTo.Properties.strings.StickyNote;
            }
            this.StickycomputerName = strcomputerName;
            StickyTextBox.Focus();
            // Fonts are sorted by their Source name so the list reads alphabetically.
            cmbFontFamily.ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source);

            cmbFontSize.ItemsSource = new List<double>() { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
            // The backing field is already false, so this assignment raises no PropertyChanged.
            isSaveEnabled = false;
            // Pointing DataContext at the window lets the XAML bind directly to isSaveEnabled.
            this.DataContext = this;
            
        }

        private void CloseIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Subscribers get null for both sender and args and cannot tell which note raised the
            // event from them.
            closeStickyNote?.Invoke(null,null);
        }
        /// <summary>
        /// Locks the note: hides any open menu and the button that opens it, then makes the text
        /// read-only. StartEditing undoes the last two steps but leaves the menu closed.
        /// </summary>
        internal void StopEditing()
        {
            DisableCustomMenu();
            MoreIconBtn.Visibility = Visibility.Hidden;
            StickyTextBox.IsReadOnly = true;
        }
        internal void StartEditing()
        {
            MoreIconBtn.Visibility = Visibility.Visible;
            StickyTextBox.IsReadOnly  = false;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StickyTextBox.Focus();
        }

        /// <summary>
        /// Mirrors the selection's formatting on the toolbar. GetPropertyValue returns UnsetValue
        /// when the selection mixes values, so a half-bold selection leaves Bold unchecked.
        /// </summary>
        private void rtbEditor_SelectionChanged(object sender, RoutedEventArgs e)
        {
            object temp = StickyTextBox.Selection.GetPropertyValue(Inline.FontWeightProperty);
            btnBold.IsChecked = (temp != DependencyProperty.UnsetValue) && (temp.Equals(FontWeights.Bold));
            temp = StickyTextBox.Selection.GetPropertyValue(Inline.FontStyleProperty);
            btnItalic.IsChecked = (temp != DependencyProperty.UnsetValue) && (temp.Equals(FontStyles.Italic));
            temp = StickyTextBox.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
            btnUnderline.IsChecked = (temp != DependencyProperty.UnsetValue) && (temp.Equals(TextDecorations.Underline));
            temp = StickyTextBox.Selection.GetPropertyValue(Inline.FontFamilyProperty);
            // Setting the combo boxes from the selection can fire their change handlers, which
            // then write the same value back to the selection.
            cmbFontFamily.SelectedItem = temp;
            temp = StickyTextBox.Selection.GetPropertyValue(Inline.FontSizeProperty);
            cmbFontSize.Text = temp.ToString();
        }
        /// <summary>
        /// A cancelled dialog does nothing. FileMode.Create overwrites an existing file, and the
        /// whole document from ContentStart to ContentEnd is written as RTF. Button_Click calls
        /// this with null arguments, which are never read.
        /// </summary>
        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Rich Text Format (*.rtf)|*.rtf|All files (*.*)|*.*";
            if (sfd.ShowDialog() == true)
            {

                using (System.IO.FileStream fileStream = new System.IO.FileStream(sfd.FileName, System.IO.FileMode.Create))
                {
                    TextRange range = new TextRange(StickyTextBox.Document.ContentStart, StickyTextBox.Document.ContentEnd);
                    range.Save(fileStream, DataFormats.Rtf);
                }
            }
        }
        private void cmbFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A font applies only when the note is editable and the selection holds
                // non-whitespace text, so a bare caret or a selection of spaces is left unchanged.
                if (!StickyTextBox.IsReadOnly && StickyTextBox.Selection.Text.Trim().Length > 0)
                {
                    if(cmbFontFamily.SelectedItem != null)
                    StickyTextBox.Selection.ApplyPropertyValue(Inline.FontFamilyProperty, cmbFontFamily.SelectedItem);
                }
            }
            catch(Exception ex)
            {
            }
        }
        private void cmbFontSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!StickyTextBox.IsReadOnly && StickyTextBox.Selection.Text.Trim().Length > 0)
                {
                    // The typed text is passed as a string for WPF to convert to a size. Text that
                    // will not convert throws, and the catch absorbs it.
                    StickyTextBox.Selection.ApplyPropertyValue(Inline.FontSizeProperty, cmbFontSize.Text);
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Save_Executed(null, null);
        }

        private void MainScreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed, so that failure is
                // caught here.
                DragMove();
            }
            catch(Exception ex) { }
        }

        private void StickyTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Saving is allowed whenever the document has content. The timestamp is refreshed on
            // every TextChanged, whether or not content was added.
            if (!IsRichTextBoxEmpty(sender as RichTextBox))
            {
                isSaveEnabled = true;
            }
            else
            {
                isSaveEnabled = false;
            }
            LastUpdate.Text = string.Format("{0} {1}", ObriTo.Properties.strings.Last_Update, DateTime.Now.ToString());
        }
        /// <summary>
        /// A document with no blocks is empty. Otherwise the first insertion position after the
        /// start is compared with the last one before the end, and if they are the same point only
        /// one caret spot exists. For example, a fresh document holding one empty paragraph returns
        /// true, but after typing "a" the end position moves past it and the result is false.
        /// </summary>
        public bool IsRichTextBoxEmpty(RichTextBox rtb)
        {
            if (rtb.Document.Blocks.Count == 0)
            {
                return true;
            }
            TextPointer startPoint = rtb.Document.ContentStart.GetNextInsertionPosition(LogicalDirection.Forward);
            TextPointer endPoint = rtb.Document.ContentEnd.GetNextInsertionPosition(LogicalDirection.Backward);
            return (startPoint.CompareTo(endPoint) == 0);
        }
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog colorDialog1 = new System.Windows.Forms.ColorDialog();
            if (colorDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The WinForms dialog returns a System.Drawing colour, which is copied channel by
                // channel into a WPF Color.
                var col = System.Windows.Media.Color.FromArgb(colorDialog1.Color.A, colorDialog1.Color.R, colorDialog1.Color.G, colorDialog1.Color.B);
                TextRange txtrnge = new TextRange(StickyTextBox.Selection.Start, StickyTextBox.Selection.End);
                // Only the selected range gets the new foreground brush.
                txtrnge.ApplyPropertyValue(FlowDocument.ForegroundProperty, new SolidColorBrush(col));
            }
        }
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog colorDialog1 = new System.Windows.Forms.ColorDialog();
            if (colorDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var col = System.Windows.Media.Color.FromArgb(colorDialog1.Color.A, colorDialog1.Color.R, colorDialog1.Color.G, colorDialog1.Color.B);
                TextRange txtrnge = new TextRange(StickyTextBox.Selection.Start, StickyTextBox.Selection.End);
                // Same as the foreground picker, but the chosen colour goes to the selection's
                // background, which highlights the text.
                txtrnge.ApplyPropertyValue(FlowDocument.BackgroundProperty, new SolidColorBrush(col));
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking hides the formatting toolbar completely (Collapsed), so the layout closes
            // the gap.
            StickyToolBar.Visibility = Visibility.Collapsed;
            DisableCustomMenu();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            StickyToolBar.Visibility = Visibility.Visible;
            DisableCustomMenu();
        }

        #region Color Tab
        /// <summary>
        /// Each of the six colour-tab handlers sets matching backgrounds on the grid, toolbar and
        /// text box. It gives its own swatch a border thickness of 2 and every other swatch 1,
        /// which marks the current choice. A new swatch must be added to all six handlers.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WritingGrid.Background = new SolidColorBrush(Color.FromArgb(255, 246, 247, 172));
            StickyToolBar.Background = new SolidColorBrush(Color.FromArgb(255, 242, 244, 159));
            StickyTextBox.Background = new SolidColorBrush(Color.FromArgb(255, 253, 252, 209));
            YellowBorder.BorderThickness = new Thickness(2);
            PinkBorder.BorderThickness = new Thickness(1);
            GreenBorder.BorderThickness = new Thickness(1);
            BlueBorder.BorderThickness = new Thickness(1);
            OrangeBorder.BorderThickness = new Thickness(1);
            DefaultBorder.BorderThickness = new Thickness(1);
            DisableCustomMenu();
        }
        private void Border_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            WritingGrid.Background = new SolidColorBrush(Color.FromArgb(255, 231, 204, 248));
            StickyToolBar.Background = new SolidColorBrush(Color.FromArgb(255, 216, 193, 240));
            StickyTextBox.Background = new SolidColorBrush(Color.FromArgb(255, 249, 232, 255));
            YellowBorder.BorderThickness = new Thickness(1);
            PinkBorder.BorderThickness = new Thickness(2);
            GreenBorder.BorderThickness = new Thickness(1);
            BlueBorder.BorderThickness = new Thickness(1);
            OrangeBorder.BorderThickness = new Thickness(1);
            DefaultBorder.BorderThickness = new Thickness(1);
            DisableCustomMenu();
        }
        private void Border_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            WritingGrid.Background = new SolidColorBrush(Color.FromArgb(255, 222, 248, 151));
            StickyToolBar.Background = new SolidColorBrush(Color.FromArgb(255, 207, 238, 143));
            StickyTextBox.Background = new SolidColorBrush(Color.FromArgb(255, 240, 255, 189));
            YellowBorder.BorderThickness = new Thickness(1);
            PinkBorder.BorderThickness = new Thickness(1);
            GreenBorder.BorderThickness = new Thickness(2);
            BlueBorder.BorderThickness = new Thickness(1);
            OrangeBorder.BorderThickness = new Thickness(1);
            DefaultBorder.BorderThickness = new Thickness(1);
            DisableCustomMenu();
        }
        private void Border_MouseLeftButtonDown_3(object sender, MouseButtonEventArgs e)
        {
            WritingGrid.Background = new SolidColorBrush(Color.FromArgb(255, 210, 232, 249));
            StickyToolBar.Background = new SolidColorBrush(Color.FromArgb(255, 195, 223, 246));
            StickyTextBox.Background = new SolidColorBrush(Color.FromArgb(255, 228, 242, 253));
            YellowBorder.BorderThickness = new Thickness(1);
            PinkBorder.BorderThickness = new Thickness(1);
            GreenBorder.BorderThickness = new Thickness(1);
            BlueBorder.BorderThickness = new Thickness(2);
            OrangeBorder.BorderThickness = new Thickness(1);
            DefaultBorder.BorderThickness = new Thickness(1);
            DisableCustomMenu();
        }
        private void Border_MouseLeftButtonDown_4(object sender, MouseButtonEventArgs e)
        {
            WritingGrid.Background = new SolidColorBrush(Color.FromArgb(255, 243, 224, 169));
            StickyToolBar.Background = new SolidColorBrush(Color.FromArgb(255, 228, 213, 161));
            StickyTextBox.Background = new SolidColorBrush(Color.FromArgb(255, 254, 239, 201));
            YellowBorder.BorderThickness = new Thickness(1);
            PinkBorder.BorderThickness = new Thickness(1);
            GreenBorder.BorderThickness = new Thickness(1);
            BlueBorder.BorderThickness = new Thickness(1);
            OrangeBorder.BorderThickness = new Thickness(2);
            DefaultBorder.BorderThickness = new Thickness(1);
            DisableCustomMenu();
        }
        /// <summary>
        /// Handles the DefaultBorder swatch, which gives the text box a fully opaque white
        /// background.
        /// </summary>
        private void Border_MouseLeftButtonDown_5(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Media.Brush bac = new SolidColorBrush(Color.FromArgb(255, 238, 244, 247));
            System.Windows.Media.Brush stickBac = new SolidColorBrush(Color.FromArgb(255, 213, 227, 234));
            WritingGrid.Background = bac;
            StickyToolBar.Background = stickBac;
            StickyTextBox.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            YellowBorder.BorderThickness = new Thickness(1);
            PinkBorder.BorderThickness = new Thickness(1);
            GreenBorder.BorderThickness = new Thickness(1);
            BlueBorder.BorderThickness = new Thickness(1);
            OrangeBorder.BorderThickness = new Thickness(1);
            DefaultBorder.BorderThickness = new Thickness(2);
            DisableCustomMenu();
        }
        #endregion
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Focus goes back to the text box so the new selection shows and can be typed over.
            StickyTextBox.SelectAll();
            DisableCustomMenu();
            StickyTextBox.Focus();
        }

        #region CustomMenu
        private void CutText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Focus returns to the text box after each menu action, so the caret stays usable once
            // the menu closes.
            StickyTextBox.Cut();
            DisableCustomMenu();
            StickyTextBox.Focus();
        }
        private void CopyText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StickyTextBox.Copy();
            DisableCustomMenu();
            StickyTextBox.Focus();
        }
        private void PasteText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pasting is skipped while the note is read-only, and the menu then stays open.
            if (!StickyTextBox.IsReadOnly)
            {
                StickyTextBox.Paste();
                CustomMenu.Visibility = Visibility.Hidden;
                StickyTextBox.Focus();
            }
        }

        /// <summary>
        /// Runs each time the menu becomes visible and enables its items for the current state.
        /// Paste needs non-whitespace clipboard text, Select All needs a non-empty document, and
        /// Cut and Copy also need a non-whitespace selection. Disabled items are drawn in grey
        /// instead of black. For example, an empty note with "abc" on the clipboard enables only
        /// Paste.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if(Clipboard.GetText().Trim().Length>0)
                {
                    PasteText.IsEnabled = true;
                    PasteText.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                }
                else
                {
                    PasteText.IsEnabled = false;
                    PasteText.Foreground = new SolidColorBrush(Color.FromArgb(255, 211, 211, 211));
                }
                if (!IsRichTextBoxEmpty(StickyTextBox))
                {
                    SelectAllText.IsEnabled = true;
                    SelectAllText.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                    if (StickyTextBox.Selection.Text.Trim().Length > 0)
                    {
                        CutText.IsEnabled = true;
                        CutText.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                        CopyText.IsEnabled = true;
                        CopyText.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));                        
                    }
                    else
                    {
                        CutText.IsEnabled = false;
                        CutText.Foreground = new SolidColorBrush(Color.FromArgb(255, 211, 211, 211));
                        CopyText.IsEnabled = false;
                        CopyText.Foreground = new SolidColorBrush(Color.FromArgb(255, 211, 211, 211));
                    }
                }
                else
                {
                    SelectAllText.IsEnabled = false;
                    SelectAllText.Foreground = new SolidColorBrush(Color.FromArgb(255, 211, 211, 211));
                    CutText.IsEnabled = false;
                    CutText.Foreground = new SolidColorBrush(Color.FromArgb(255, 211, 211, 211));
                    CopyText.IsEnabled = false;
                    CopyText.Foreground = new SolidColorBrush(Color.FromArgb(255, 211, 211, 211));
                }
            }
        }
        /// <summary>
        /// Toggles the menu. Focusing it on open means focus landing elsewhere later can reach
        /// AnythingElse_GotFocus and close it.
        /// </summary>
        private void MoreIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (CustomMenu.Visibility == Visibility.Visible)
            {
                DisableCustomMenu();
            }
            else
            {
                CustomMenu.Visibility = Visibility.Visible;
                CustomMenu.Focus();

            }

        }
        private void AnythingElse_GotFocus(object sender, RoutedEventArgs e)
        {
            CustomMenu.Visibility = Visibility.Hidden;
            DisableCustomMenu();
        }
        private void DeleteText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(!StickyTextBox.IsReadOnly)
            {
                // Clearing every block leaves Blocks.Count at zero, which IsRichTextBoxEmpty
                // treats as empty. The TextChanged that follows therefore sets isSaveEnabled to
                // false.
                StickyTextBox.Document.Blocks.Clear();
                DisableCustomMenu();
            }
        }
        private void DisableCustomMenu()
        {
            CustomMenu.Visibility = Visibility.Hidden;
        }
        #endregion

        /// <summary>
        /// Any mouse press inside the text box closes the menu before the box handles the press.
        /// </summary>
        private void StickyTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DisableCustomMenu();
        }

        private void CloseIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hand cursor is set only when the window is not showing the wait cursor, so a
            // busy indicator is not replaced.
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            // Swaps in the hover image; MouseLeave restores the normal one and clears the cursor
            // override.
            CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void CloseIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
            }
            CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        private void MoreIconBtn_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the icon's toggle logic, which ignores both arguments, so nulls are passed.
            MoreIcon_MouseDown(null,null);
        }

        private void MoreIconBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Same wait-cursor guard as on the close icon; MouseLeave clears the override under
            // the same condition.
            if(Cursor != Cursors.Wait)
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void MoreIconBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if(Cursor!=Cursors.Wait)
            Mouse.OverrideCursor = null;
        }
    }
}
