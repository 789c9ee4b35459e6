/*
 * A WinForms user control for editing one SQL WHERE condition of the form field, operator, value,
 * with an optional AND/OR link to a nested GroupOfConditionItems. Each part is shown as a link
 * label; clicking it uses SwapControls to put an editing combo or text box in its place, and the
 * editor's change or LostFocus handler runs the matching Change method, which stores the choice in
 * the _str fields and shows the link again. GetSQLCondition and ToXml read those stored strings
 * and recurse into the nested group, and the XmlNode constructor rebuilds the same state. The
 * _isLoading flag makes the Change methods ignore the selection events raised while the combos are
 * being filled.
 */
using ElneFen;
using ElneFen.SyvonixDAL;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace SqlConditionBuilder
{
    /// <summary>
    /// Represents a single simple condition item (e.g. comparison field between a value)
    /// </summary>
    public class ConditionItem : UserControl
    {
        /// <summary>
        /// Element and attribute names read by the XmlNode constructor and InitCondition; ToXml
        /// writes the same names as literal text, so both must be changed together.
        /// </summary>
        private const string XmlRoot = "Condition";
        private const string XmlField = "Field";
        private const string XmlAttName = "Name";
        private const string XmlAttCompare = "Compare";
        private const string XmlAttValue = "Value";
        private const string XmlAttDisplay = "Display";
        private const string XmlLogic = "Logic";
        /// <summary>
        /// Table whose fields fill cmbField and which is passed on to any nested group; it stays
        /// null when the parameterless constructor is used.
        /// </summary>
        private IDbTable _table;
        /// <summary>
        /// Nested group shown below the logical link, or null when there is none; GetSQLCondition
        /// and ToXml recurse into it, and UpdateLinksSizeAndPosition grows this control to fit it.
        /// </summary>
        private GroupOfConditionItems _subCondition;
        /// <summary>
        /// Which operator list cmbCompare is bound to, so ChangeField only rebinds, and resets the
        /// chosen operator, when the field's list kind changes.
        /// </summary>
        private eCompareType _lastComparison;
        private IDbField _currentField;
        private IContainer components;
        private LinkLabel lnkField;
        private LinkLabel lnkCompare;
        private LinkLabel lnkValues;
        private ComboBox cmbField;
        private ComboBox cmbCompare;
        private ComboBox cmbValues;
        private TextBox txtValues;
        private DateTimePicker dtValues;
        private LinkLabel lnkRemove;
        private LinkLabel lnkLogical;
        private ComboBox cmbLogical;
        private LinkLabel lnkAddSubCondition;
        private LinkLabel lnkAddCondition;
        private ToolTip ttMain;
        /// <summary>
        /// While true, ChangeField and ChangeCompare return at once, so the SelectedIndexChanged
        /// events raised while filling and selecting combos leave the labels and stored strings
        /// alone; the constructors clear it only around each selection they apply on purpose.
        /// </summary>
        private bool _isLoading = true;
        /// <summary>
        /// Operator lists. The item values are SQL operators padded with spaces, such as " &gt;= ",
        /// so GetSQLCondition can append them directly between the field name and the value.
        /// </summary>
        private readonly ArrayList _compareNumber = new ArrayList();
        private readonly ArrayList _compareBoolean = new ArrayList();
        private readonly ArrayList _compareText = new ArrayList();
        /// <summary>
        /// The current choices. _strCompare and _strLogical hold padded SQL text, _strValues may
        /// hold several values separated by semicolons, and _strValuesDisplay is the text shown on
        /// lnkValues and in its tooltip.
        /// </summary>
        private string _strCompare = string.Empty;
        private string _strLogical = string.Empty;
        private string _strValuesDisplay = string.Empty;
        private string _strValues = string.Empty;
        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check even
        /// when nothing has subscribed.
        /// </summary>
        public event ValuesClickHandler OnValuesClick = delegate { };
        public event EventHandler OnAddCondition = delegate { };
        public event EventHandler OnRemove = delegate { };
        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionItem" /> class.
        /// </summary>
        public ConditionItem()
        {
            // This constructor skips BeginInit, so no table is set, the combos stay empty and
            // _currentField stays null; GetSQLCondition then returns an empty string and ToXml
            // returns an empty Condition element.
            this.InitializeComponent();
            Translations.TranslateForm(this, this.ttMain);
            this.Height = 30;
            this._isLoading = false;
        }
        public ConditionItem(IDbTable tableStructure)
        {
            // _isLoading is set before BeginInit so the selection events raised while the combos
            // are filled are ignored; EndInit clears it and refreshes every label once.
            this._isLoading = true;
            this.BeginInit(tableStructure);
            this.EndInit();
        }
        public ConditionItem(IDbTable tableStructure, XmlNode node)
        {
            this._isLoading = true;
            this.BeginInit(tableStructure);
            // Children are applied in document order: Field sets field, operator and value; Logic
            // shows the AND/OR link; any other element is handed to a new nested group. A Logic
            // element that comes before Field is applied before the field is selected.
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode child = node.ChildNodes[i];
                switch (child.Name)
                {
                    case XmlField:
                        this.InitCondition(child);
                        break;
                    case XmlLogic:
                        this._isLoading = false;
                        // The stored text is trimmed and then padded with one space on each side
                        // to match the combo values " AND " and " OR ", so both "OR" and " OR "
                        // select the OR item.
                        this.cmbLogical.SelectedValue = " " + child.InnerText.Trim() + " ";
                        this.ChangeLogical();
                        this.DisplayLogical();
                        this._isLoading = true;
                        break;
                    default:
                        this.AddSubCondition(child);
                        break;
                }
            }
            this.EndInit();
        }
        private void BeginInit(IDbTable tableStructure)
        {
            this.InitializeComponent();
            Translations.TranslateForm(this, this.ttMain);
            // Sizes the control to end 5 pixels below the add-condition link; with the designer
            // values that is 30 + 13 + 5 = 48.
            this.Height = this.lnkAddCondition.Top + this.lnkAddCondition.Height + 5;
            this._table = tableStructure;
            this.InitField();
            this.InitCompare();
            this.InitValues();
            this.InitLogical();
            this.InitCondition();
        }
        private void InitCondition(XmlNode child)
        {
            // Selects the combo item whose IDbField name equals the Name attribute, with
            // _isLoading cleared just for that step so ChangeField switches the operator list to
            // suit the field. If no name matches, the field chosen earlier stays selected.
            if (child.Attributes != null && child.Attributes[XmlAttName] != null)
            {
                foreach (object item in this.cmbField.Items)
                {
                    if (((IDbField)((ComboBoxItem)item).Value).Name == child.Attributes[XmlAttName].Value)
                    {
                        this._isLoading = false;
                        this.cmbField.SelectedItem = item;
                        this.ChangeField();
                        this._isLoading = true;
                        break;
                    }
                }
            }
            if (child.Attributes != null && child.Attributes[XmlAttCompare] != null)
            {
                this._isLoading = false;
                // Compare holds an index into whichever operator list the selected field uses, so
                // the same index can mean a different operator for a field of another type.
                this.cmbCompare.SelectedIndex = Convert.ToInt32(child.Attributes[XmlAttCompare].Value);
                this.ChangeCompare();
                this._isLoading = true;
            }
            // Value and Display must both be present for a value to be restored; if either is
            // missing, the defaults from InitValues remain.
            if (child.Attributes == null || child.Attributes[XmlAttValue] == null || child.Attributes[XmlAttDisplay] == null)
            {
                return;
            }
            string value = child.Attributes[XmlAttValue].Value;
            // A Display that differs from Value marks a value set through OnValuesClick; it is
            // kept as given rather than pushed through the value editors. When the two are equal,
            // vdisplay is empty and the value goes into cmbValues or txtValues.
            string vdisplay = child.Attributes[XmlAttValue].Value != child.Attributes[XmlAttDisplay].Value ? child.Attributes[XmlAttDisplay].Value : string.Empty;
            this._isLoading = false;
            bool custom = false;
            if (vdisplay != string.Empty)
            {
                custom = true;
                this._strValues = value;
                this._strValuesDisplay = vdisplay;
            }
            else if (this._currentField.Type == eFieldType.Boolean)
            {
                // For Boolean fields the Value attribute is converted to an integer and used
                // directly as the cmbValues index.
                this.cmbValues.SelectedIndex = Convert.ToInt32(value);
            }
            else
            {
                this.txtValues.Text = value;
            }
            this.ChangeValues(custom);
            this._isLoading = true;
        }
        /// <summary>
        /// Runs every Change method once with _isLoading cleared, so the labels show the final
        /// combo state. ChangeValues runs in custom mode only when a display text was restored, so
        /// restored custom values are not overwritten by txtValues.
        /// </summary>
        private void EndInit()
        {
            this._isLoading = false;
            this.ChangeField();
            this.ChangeCompare();
            this.ChangeValues(this._strValuesDisplay != string.Empty);
            this.ChangeLogical();
        }
        /// <summary>
        /// Initialize the field of CONDITION
        /// </summary>
        private void InitField()
        {
            this.cmbField.LostFocus += new EventHandler(this.cmbField_LostFocus);
            // Each field is wrapped in a ComboBoxItem, so cmbField.SelectedValue is the IDbField
            // object itself and SelectedItem text is its name.
            IDbFieldCollection fields = this._table.Fields;
            ArrayList source = new ArrayList();
            foreach (IDbField fi in fields)
            {
                source.Add(new ComboBoxItem(fi, fi.Name));
            }
            this.cmbField.ValueMember = ComboBoxItem.VALUE_MEMBER;
            this.cmbField.DisplayMember = ComboBoxItem.DISPLAY_MEMBER;
            this.cmbField.DataSource = source;
            if (this.cmbField.Items.Count > 0)
            {
                this.cmbField.SelectedIndex = 0;
            }
            this.SetIdealSizeOfCombos(this.cmbField);
        }
        private void cmbField_LostFocus(object sender, EventArgs e)
        {
            this.ChangeField();
        }
        private void lnkField_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.SwapControls(this.lnkField, this.cmbField);
        }
        private void cmbField_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ChangeField();
        }
        /// <summary>
        /// Compares by reference against the combo's value and returns early for the same field, so
        /// reselecting it keeps the chosen operator. A new field picks an operator list from its
        /// type: Boolean gets = and &lt;&gt;, Number and Date get the two-item list, every other
        /// type gets the six-item list.
        /// </summary>
        private void ChangeField()
        {
            if (this._isLoading)
            {
                return;
            }
            if (this._currentField == this.cmbField.SelectedValue)
            {
                return;
            }
            this._currentField = (IDbField)this.cmbField.SelectedValue;
            eCompareType compare = eCompareType.Number;
            switch (this._currentField.Type)
            {
                case eFieldType.Boolean:
                    compare = eCompareType.Boolean;
                    break;
                case eFieldType.Number:
                case eFieldType.Date:
                    compare = eCompareType.Text;
                    break;
            }
            if (compare != this._lastComparison)
            {
                switch (compare)
                {
                    case eCompareType.Boolean:
                        // Rebinding DataSource and setting SelectedIndex to 0 raises
                        // SelectedIndexChanged, which runs ChangeCompare, so after a field change
                        // the operator becomes the first item of the new list.
                        this.cmbCompare.DataSource = this._compareBoolean;
                        break;
                    case eCompareType.Text:
                        this.cmbCompare.DataSource = this._compareText;
                        break;
                    default:
                        this.cmbCompare.DataSource = this._compareNumber;
                        break;
                }
                this._lastComparison = compare;
                this.cmbCompare.SelectedIndex = 0;
                this.SetIdealSizeOfCombos(this.cmbCompare);
            }
            this.cmbField.Visible = false;
            this.lnkField.Visible = true;
            this.lnkField.Text = this._currentField.Name;
            this.UpdateLinksSizeAndPosition();
        }
        /// <summary>
        /// Initializes the compare object
        /// </summary>
        private void InitCompare()
        {
            this.cmbCompare.LostFocus += new EventHandler(this.cmbCompare_LostFocus);
            // The three lists are bound by reference to cmbCompare in ChangeField, so they are
            // filled here once, before any binding happens.
            this._compareBoolean.Clear();
            this._compareNumber.Add(new ComboBoxItem(" = ", Translations.t("ItemEqualTo")));
            this._compareNumber.Add(new ComboBoxItem(" <> ", Translations.t("ItemDifferentTo")));
            this._compareNumber.Add(new ComboBoxItem(" > ", Translations.t("ItemGreatherThan")));
            this._compareNumber.Add(new ComboBoxItem(" >= ", Translations.t("ItemGreatherOrEqualThan")));
            this._compareNumber.Add(new ComboBoxItem(" < ", Translations.t("ItemLowerThan")));
            this._compareNumber.Add(new ComboBoxItem(" <= ", Translations.t("ItemLowerOrEqualThan")));
            this._compareBoolean.Add(new ComboBoxItem(" = ", Translations.t("ItemEqualTo")));
            this._compareBoolean.Add(new ComboBoxItem(" <> ", Translations.t("ItemDifferentTo")));
            this._compareText.Add(new ComboBoxItem(" = ", Translations.t("ItemEqualTo")));
            this._compareText.Add(new ComboBoxItem(" <> ", Translations.t("ItemDifferentTo")));
            this.cmbCompare.DisplayMember = ComboBoxItem.DISPLAY_MEMBER;
            this.cmbCompare.ValueMember = ComboBoxItem.VALUE_MEMBER;
            this.cmbCompare.DataSource = this._compareNumber;
            this._lastComparison = eCompareType.Number;
            this.cmbCompare.SelectedIndex = 0;
            this.SetIdealSizeOfCombos(this.cmbCompare);
        }
        private enum eCompareType
        {
            Number,
            Boolean,
            Text
        }
        private void cmbCompare_LostFocus(object sender, EventArgs e)
        {
            this.ChangeCompare();
        }
        private void lnkCompare_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.SwapControls(this.lnkCompare, this.cmbCompare);
        }
        private void cmbCompare_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ChangeCompare();
        }
        /// <summary>
        /// Takes the padded operator from SelectedValue for SQL and the translated text for the
        /// link label, then hides the combo and shows the link again, which closes the edit started
        /// by SwapControls.
        /// </summary>
        private void ChangeCompare()
        {
            if (this._isLoading)
            {
                return;
            }
            this._strCompare = this.cmbCompare.SelectedValue.ToString();
            this.cmbCompare.Visible = false;
            this.lnkCompare.Visible = true;
            this.lnkCompare.Text = ((ComboBoxItem)this.cmbCompare.SelectedItem).Text;
            this.UpdateLinksSizeAndPosition();
        }
        /// <summary>
        /// Initializes the Values object
        /// </summary>
        private void InitValues()
        {
            this.lnkValues.MouseHover += new EventHandler(this.lnkValues_MouseHover);
            this.lnkValues.MouseLeave += new EventHandler(this.lnkValues_MouseLeave);
            this.txtValues.LostFocus += new EventHandler(this.txtValues_LostFocus);
            this.cmbValues.LostFocus += new EventHandler(this.cmbValues_LostFocus);
            // Boolean values are stored as the strings "0" and "-1" and are written to _strValues
            // as they are, then formatted for SQL by the field's GetValueForQuery.
            ArrayList source = new ArrayList()
            {
                new ComboBoxItem("0", Translations.t("ItemFALSE")),
                new ComboBoxItem("-1", Translations.t("ItemTRUE"))
            };
            this.cmbValues.DisplayMember = ComboBoxItem.DISPLAY_MEMBER;
            this.cmbValues.ValueMember = ComboBoxItem.VALUE_MEMBER;
            this.cmbValues.DataSource = source;
            this.cmbValues.SelectedIndex = 0;
            this.cmbValues.Width = 100;
            // New conditions start with the value NULL, which GetSQLCondition turns into IS NULL
            // or IS NOT NULL instead of a comparison.
            this.txtValues.Text = "NULL";
        }
        private void lnkValues_MouseLeave(object sender, EventArgs e)
        {
            this.ttMain.Hide(this.lnkValues);
        }
        private void lnkValues_MouseHover(object sender, EventArgs e)
        {
            // lnkValues has AutoEllipsis and a maximum width of 300, so long value lists are cut
            // off on screen; the tooltip shows the whole display text.
            this.ttMain.Show(this._strValuesDisplay, this.lnkValues);
        }
        private void cmbValues_LostFocus(object sender, EventArgs e)
        {
            this.ChangeValues();
        }
        private void txtValues_LostFocus(object sender, EventArgs e)
        {
            // The text NULL, in any case and with surrounding spaces, skips the parse check. When
            // the check fails, focus returns to the text box with its text selected and the value
            // is not stored.
            if (this.txtValues.Text.ToUpper().Trim() != "NULL")
            {
                if (this._currentField.Type != eFieldType.Date && this._currentField.Type != eFieldType.Number)
                {
                    double result = 0.0;
                    if (!double.TryParse(this.txtValues.Text, out result))
                    {
                        MessageBox.Show(Translations.t("MsgEnterValidNumber"));
                        this.txtValues.SelectAll();
                        this.txtValues.Focus();
                        return;
                    }
                }
            }
            this.ChangeValues();
        }
        /// <summary>
        /// With customValues false the stored value is read back from the visible editor: the
        /// Boolean combo's value and text, or the raw text box text used for both. With true,
        /// _strValues and _strValuesDisplay are assumed set already and only the label and layout
        /// are refreshed.
        /// </summary>
        private void ChangeValues(bool customValues = false)
        {
            if (!customValues)
            {
                if (this._currentField.Type == eFieldType.Boolean)
                {
                    this._strValues = ((ComboBoxItem)this.cmbValues.SelectedItem).Value.ToString();
                    this._strValuesDisplay = ((ComboBoxItem)this.cmbValues.SelectedItem).Text;
                }
                else
                {
                    this._strValues = this.txtValues.Text;
                    this._strValuesDisplay = this._strValues;
                }
            }
            this.lnkValues.Text = this._strValuesDisplay;
            this.cmbValues.Visible = false;
            this.txtValues.Visible = false;
            this.dtValues.Visible = false;
            this.UpdateLinksSizeAndPosition();
        }
        private void lnkValues_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (this._currentField == null)
            {
                return;
            }
            // The event is passed by reference so a handler can replace it. If the handler sets
            // StopPropagation, its Values and ValuesDisplay are taken as custom values and no
            // inline editor opens. Nested groups forward their clicks here through
            // subCondition_OnValuesClick.
            ValuesClickEvent valuesClickEvent = new ValuesClickEvent(this._currentField, this._strValuesDisplay, this._strValues);
            this.OnValuesClick(this, ref valuesClickEvent);
            if (valuesClickEvent.StopPropagation)
            {
                this._strValues = valuesClickEvent.Values;
                this._strValuesDisplay = valuesClickEvent.ValuesDisplay;
                this.ChangeValues(true);
                return;
            }
            if (this._currentField.Type == eFieldType.Boolean)
            {
                this.SwapControls(this.lnkValues, this.cmbValues);
            }
            else
            {
                this.SwapControls(this.lnkValues, this.txtValues);
            }
        }
        private void InitLogical()
        {
            this.cmbLogical.LostFocus += new EventHandler(this.cmbLogical_LostFocus);
            ArrayList source = new ArrayList();
            source.Add(new ComboBoxItem(" AND ", Translations.t("ItemAND")));
            source.Add(new ComboBoxItem(" OR ", Translations.t("ItemOR")));
            this.cmbLogical.DisplayMember = ComboBoxItem.DISPLAY_MEMBER;
            this.cmbLogical.ValueMember = ComboBoxItem.VALUE_MEMBER;
            this.cmbLogical.DataSource = source;
            this.cmbLogical.SelectedIndex = 0;
            this.cmbLogical.Width = 100;
        }
        private void cmbLogical_LostFocus(object sender, EventArgs e)
        {
            this.ChangeLogical();
        }
        private void cmbLogical_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ChangeLogical();
        }
        private void lnkLogical_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.SwapControls(this.lnkLogical, this.cmbLogical);
            this.lnkAddSubCondition.Left = this.cmbLogical.Width + 30;
        }
        /// <summary>
        /// Has no _isLoading check, so it always updates _strLogical and the label; the XML
        /// constructor calls it directly after selecting the stored logic.
        /// </summary>
        private void ChangeLogical()
        {
            this._strLogical = this.cmbLogical.SelectedValue.ToString();
            this.lnkLogical.Text = ((ComboBoxItem)this.cmbLogical.SelectedItem).Text;
            if (this.cmbLogical.Visible)
            {
                this.cmbLogical.Visible = false;
                this.lnkLogical.Visible = true;
            }
            this.UpdateLinksSizeAndPosition();
        }
        private void lnkAddSubCondition_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.AddSubCondition();
        }
        private void subCondition_Resize(object sender, EventArgs e)
        {
            this.UpdateLinksSizeAndPosition();
        }
        private void subCondition_OnRemove(object sender, EventArgs e)
        {
            this.RemoveSubCondition();
        }
        private void AddSubCondition()
        {
            this.AddSubCondition(null);
        }
        /// <summary>
        /// Shows the logical link first, which also hides both add links while a nested group
        /// exists. The group is placed 5 pixels below the logical link, and its resize, remove and
        /// value-click events are wired up so this control can relayout, remove it, or pass clicks
        /// on.
        /// </summary>
        private void AddSubCondition(XmlNode Node)
        {
            this.DisplayLogical();
            this._subCondition = null;
            if (Node == null)
            {
                this._subCondition = new GroupOfConditionItems(this._table);
            }
            else
            {
                this._subCondition = new GroupOfConditionItems(this._table, Node);
            }
            this._subCondition.Top = this.lnkLogical.Top + this.lnkLogical.Height + 5;
            this._subCondition.Resize += new EventHandler(this.subCondition_Resize);
            this._subCondition.OnRemove += new EventHandler(this.subCondition_OnRemove);
            this._subCondition.OnValuesClick += new ValuesClickHandler(this.subCondition_OnValuesClick);
            this.Controls.Add(this._subCondition);
            this._subCondition.Update();
            this.UpdateLinksSizeAndPosition();
        }
        private void subCondition_OnValuesClick(object sender, ref ValuesClickEvent e)
        {
            this.OnValuesClick(sender, ref e);
        }
        /// <summary>
        /// Restores the add links and clears _strLogical through HideLogical, shrinks the control
        /// back to the add-condition row, then detaches and disposes the group. _subCondition is
        /// set to null so GetSQLCondition and ToXml stop recursing into it.
        /// </summary>
        private void RemoveSubCondition()
        {
            this.HideLogical();
            this.Height = this.lnkAddCondition.Top + this.lnkAddCondition.Height + 5;
            this.Update();
            this._subCondition.Visible = false;
            this.Controls.Remove(this._subCondition);
            this._subCondition.Dispose();
            this._subCondition = null;
            this.UpdateLinksSizeAndPosition();
        }
        private void InitCondition()
        {
            this.lnkAddCondition.Left = this.lnkField.Left;
        }
        private void lnkAddCondition_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // This control only raises the event; adding a sibling condition is left to
            // subscribers.
            this.OnAddCondition(this, new EventArgs());
        }
        /// <summary>
        /// Switches boths controls
        /// </summary>
        /// <param name="CurrentControl">The current visible control</param>
        /// <param name="ControlToSwitchOn">The control to switch</param>
        private void SwapControls(Control CurrentControl, Control ControlToSwitchOn)
        {
            // The editor is moved onto the link's position, shown and focused. Its LostFocus or
            // selection handler later calls the matching Change method, which hides it and shows
            // the link again.
            ControlToSwitchOn.Top = CurrentControl.Top;
            ControlToSwitchOn.Left = CurrentControl.Left;
            ControlToSwitchOn.Visible = true;
            ControlToSwitchOn.Focus();
            CurrentControl.Visible = false;
        }
        /// <summary>
        /// Handles the Click event of the lnkRemove control
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
        private void lnkRemove_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Raises OnRemove for subscribers; this control does not remove itself.
            this.OnRemove(this, new EventArgs());
        }
        /// <summary>
        /// Estimates 7 pixels per character of the longest item text plus 20 for the drop-down
        /// button; a longest item of 12 characters gives 12 * 7 + 20 = 104 pixels.
        /// </summary>
        private void SetIdealSizeOfCombos(ComboBox Combo)
        {
            int MaxLengthOfItems = 0;
            foreach (ComboBoxItem item in Combo.Items)
            {
                if (item.Text.Length > MaxLengthOfItems)
                {
                    MaxLengthOfItems = item.Text.Length;
                }
            }
            Combo.Width = MaxLengthOfItems * 7 + 20;
            Combo.Update();
        }
        /// <summary>
        /// Places the field, operator, value and remove links left to right with 30-pixel gaps,
        /// each starting at the previous link's left edge plus its auto-sized width. For example, a
        /// field link at left 4 with width 57 puts the operator link at 91. The control's width
        /// ends 30 pixels after the remove link, widened to the nested group's width plus 5 and
        /// lengthened to 5 pixels below the group when one exists.
        /// </summary>
        private void UpdateLinksSizeAndPosition()
        {
            this.lnkField.Visible = true;
            this.lnkField.Update();

            this.lnkCompare.Left = this.lnkField.Left + this.lnkField.Width + 30;
            this.lnkCompare.Visible = true;
            this.lnkCompare.Update();

            this.lnkValues.Left = this.lnkCompare.Left + this.lnkCompare.Width + 30;
            this.lnkValues.Visible = true;
            this.lnkValues.Update();

            this.lnkRemove.Left = this.lnkValues.Left + this.lnkValues.Width + 30;
            this.lnkAddSubCondition.Left = this.lnkAddCondition.Left + this.lnkAddCondition.Width + 30;

            int width = this.lnkRemove.Left + this.lnkRemove.Width + 30;
            if (this._subCondition == null)
            {
                this.Width = width;
            }
            else
            {
                if (width < _subCondition.Width + 5) width = _subCondition.Width + 5;
                this.Height = this._subCondition.Top + this._subCondition.Height + 5;
                this.Width = width;
            }
            this.Update();
        }
        /// <summary>
        /// Forces the visible state of the logical control
        /// </summary>
        public void DisplayLogical()
        {
            this.lnkLogical.Visible = true;
            // Takes the current combo value into _strLogical at once, because GetSQLCondition
            // appends it whenever the logical link is visible.
            this._strLogical = this.cmbLogical.SelectedValue.ToString();
            this.lnkAddCondition.Visible = false;
            this.lnkAddSubCondition.Visible = false;
            this.Update();
        }
        /// <summary>
        /// Forces the hidden state of the logical control
        /// </summary>
        public void HideLogical()
        {
            this.lnkLogical.Visible = false;
            this._strLogical = string.Empty;
            this.lnkAddCondition.Visible = true;
            this.lnkAddSubCondition.Visible = true;
            this.Update();
        }
        /// <summary>
        /// Parses the current object to produce a valid SQL condition. This expression can
        /// then be used to pass in the WHERE clause
        /// </summary>
        /// <returns>Expression in SQL</returns>
        public string GetSQLCondition()
        {
            if (this._currentField == null)
            {
                return string.Empty;
            }
            // Each non-empty entry between semicolons becomes one bracketed test, and the tests
            // are joined with OR. With field Age, operator " > " and values "3;5", the result is
            // (([Age] > x) OR ([Age] > y)), where x and y come from GetValueForQuery. The NULL
            // check tests the whole _strValues, not each entry, and uses IS NULL only when the
            // first operator item is selected.
            string[] tabValues = this._strValues.Split(';');
            string sql = string.Empty;
            foreach (string val in tabValues)
            {
                if (val == string.Empty)
                {
                    continue;
                }
                if (sql != string.Empty)
                {
                    sql += " OR ";
                }
                sql += "(";
                sql += "[" + this._currentField.Name + "]";
                if (this._strValues.ToUpper().Trim() == "NULL")
                {
                    if (this.cmbCompare.SelectedIndex == 0)
                    {
                        sql += " IS NULL";
                    }
                    else
                    {
                        sql += " IS NOT NULL";
                    }
                }
                else
                {
                    sql += this._strCompare;
                    // Each entry is written into the shared field's Value before GetValueForQuery
                    // formats it, so afterwards the field holds the last entry.
                    this._currentField.Value = val;
                    sql += this._currentField.GetValueForQuery();
                }
                sql += ")";
            }
            string szCondition = "(" + sql + ")";
            // The AND/OR text is added only while the logical link or combo is visible, and the
            // nested group's condition follows in parentheses, for example (([A] = x)) AND
            // ((...)).
            if (this.lnkLogical.Visible || this.cmbLogical.Visible)
            {
                szCondition += this._strLogical;
            }
            if (this._subCondition != null)
            {
                szCondition += "(" + _subCondition.GetSQLCondition() + ")";
            }
            return szCondition;
        }
        /// <summary>
        /// Serializes current object in a valid XML node
        /// </summary>
        /// <returns>The XML string</returns>
        public string ToXml()
        {
            if (this._currentField == null)
            {
                return "<Condition/>";
            }
            string szCondition = "<Condition>";
            szCondition += "<Field Name=\"" + XmlHelper.CleanAttribute(this._currentField.Name) + "\"";
            // The operator is saved as its list index, matching how InitCondition reads it back,
            // and the logic is saved with its padding spaces, which the XML constructor trims and
            // adds again.
            szCondition += " Compare=\"" + this.cmbCompare.SelectedIndex.ToString() + "\"";
            szCondition += " Value=\"" + XmlHelper.CleanAttribute(this._strValues) + "\"";
            szCondition += " Display=\"" + XmlHelper.CleanAttribute(this._strValuesDisplay) + "\" />";
            if (this.lnkLogical.Visible || this.cmbLogical.Visible)
            {
                szCondition += "<Logic>" + this._strLogical + "</Logic>";
            }
            if (this._subCondition != null)
            {
                // The nested group's XML is placed inside this Condition element; on load, the XML
                // constructor passes any child element that is neither Field nor Logic to a new
                // GroupOfConditionItems.
                szCondition += this._subCondition.ToXml();
            }
            return szCondition + "</Condition>";
        }
        private void dtValues_ValueChanged(object sender, EventArgs e)
        {
        }
        protected override void Dispose(bool disposing)
        {
            // components owns the tooltip; the child controls are disposed by the base
            // UserControl.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the child controls. The editing combos, text box and date picker start hidden
        /// below the link row, and SwapControls moves each into place when it is needed. The
        /// logical link also starts hidden until DisplayLogical shows it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.lnkField = new LinkLabel();
            this.lnkCompare = new LinkLabel();
            this.lnkValues = new LinkLabel();
            this.cmbField = new ComboBox();
            this.cmbCompare = new ComboBox();
            this.cmbValues = new ComboBox();
            this.txtValues = new TextBox();
            this.dtValues = new DateTimePicker();
            this.lnkRemove = new LinkLabel();
            this.lnkLogical = new LinkLabel();
            this.cmbLogical = new ComboBox();
            this.lnkAddSubCondition = new LinkLabel();
            this.lnkAddCondition = new LinkLabel();
            this.ttMain = new ToolTip(this.components);
            this.SuspendLayout();
            this.lnkField.AutoSize = true;
            this.lnkField.Location = new Point(4, 4);
            this.lnkField.Name = "lnkField";
            this.lnkField.Size = new Size(57, 13);
            this.lnkField.TabIndex = 0;
            this.lnkField.TabStop = true;
            this.lnkField.Text = "FieldName";

            this.ttMain.SetToolTip(this.lnkField, "Select a field");
            this.lnkField.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkField_LinkClicked);
            this.lnkCompare.AutoSize = true;
            this.lnkCompare.Location = new Point(75, 4);
            this.lnkCompare.Name = "lnkCompare";
            this.lnkCompare.Size = new Size(49, 13);
            this.lnkCompare.TabIndex = 1;
            this.lnkCompare.TabStop = true;
            this.lnkCompare.Text = "Compare";
            this.ttMain.SetToolTip(this.lnkCompare, "Select the type of comparison");
            this.lnkCompare.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkCompare_LinkClicked);
            this.lnkValues.AutoEllipsis = true;
            this.lnkValues.AutoSize = true;
            this.lnkValues.Location = new Point(146, 4);
            this.lnkValues.MaximumSize = new Size(300, 27);
            this.lnkValues.Name = "lnkValues";
            this.lnkValues.Size = new Size(39, 13);
            this.lnkValues.TabIndex = 2;
            this.lnkValues.TabStop = true;
            this.lnkValues.Text = "Values";
            this.lnkValues.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkValues_LinkClicked);
            this.cmbField.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbField.FormattingEnabled = true;
            this.cmbField.Location = new Point(10, 55);
            this.cmbField.Name = "cmbField";
            this.cmbField.Size = new Size(51, 21);
            this.cmbField.TabIndex = 3;
            this.cmbField.Visible = false;
            this.cmbField.SelectedIndexChanged += new EventHandler(this.cmbField_SelectedIndexChanged);
            this.cmbCompare.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbCompare.FormattingEnabled = true;
            this.cmbCompare.Location = new Point(78, 55);
            this.cmbCompare.Name = "cmbCompare";
            this.cmbCompare.Size = new Size(46, 21);
            this.cmbCompare.TabIndex = 4;
            this.cmbCompare.Visible = false;
            this.cmbCompare.SelectedIndexChanged += new EventHandler(this.cmbCompare_SelectedIndexChanged);
            this.cmbValues.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbValues.FormattingEnabled = true;
            this.cmbValues.Location = new Point(149, 55);
            this.cmbValues.Name = "cmbValues";
            this.cmbValues.Size = new Size(52, 21);
            this.cmbValues.TabIndex = 5;
            this.cmbValues.Visible = false;
            this.txtValues.Location = new Point(149, 83);
            this.txtValues.Name = "txtValues";
            this.txtValues.Size = new Size(52, 20);
            this.txtValues.TabIndex = 6;
            this.txtValues.Visible = false;
            this.dtValues.Location = new Point(149, 110);
            this.dtValues.Name = "dtValues";
            this.dtValues.Size = new Size(110, 20);
            this.dtValues.TabIndex = 7;
            this.dtValues.Visible = false;
            this.dtValues.ValueChanged += new EventHandler(this.dtValues_ValueChanged);
            this.lnkRemove.AutoSize = true;
            this.lnkRemove.Location = new Point(212, 4);
            this.lnkRemove.Name = "lnkRemove";
            this.lnkRemove.Size = new Size(47, 13);
            this.lnkRemove.TabIndex = 8;
            this.lnkRemove.TabStop = true;
            this.lnkRemove.Text = "Remove";
            this.ttMain.SetToolTip(this.lnkRemove, "Remove this condition and \r\nevery sub-conditions attached on it");
            this.lnkRemove.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkRemove_LinkClicked);

            this.lnkLogical.AutoSize = true;
            this.lnkLogical.Location = new Point(7, 30);
            this.lnkLogical.Name = "lnkLogical";
            this.lnkLogical.Size = new Size(41, 13);
            this.lnkLogical.TabIndex = 9;
            this.lnkLogical.TabStop = true;
            this.lnkLogical.Text = "Logical";
            this.ttMain.SetToolTip(this.lnkLogical, "Select a logical link");
            this.lnkLogical.Visible = false;
            this.lnkLogical.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkLogical_LinkClicked);
            this.cmbLogical.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbLogical.FormattingEnabled = true;
            this.cmbLogical.Location = new Point(10, 81);
            this.cmbLogical.Name = "cmbLogical";
            this.cmbLogical.Size = new Size(51, 21);
            this.cmbLogical.TabIndex = 10;
            this.cmbLogical.Visible = false;
            this.cmbLogical.SelectedIndexChanged += new EventHandler(this.cmbLogical_SelectedIndexChanged);
            this.lnkAddSubCondition.AutoSize = true;
            this.lnkAddSubCondition.Location = new Point(133, 30);
            this.lnkAddSubCondition.Name = "lnkAddSubCondition";
            this.lnkAddSubCondition.Size = new Size(92, 13);
            this.lnkAddSubCondition.TabIndex = 11;
            this.lnkAddSubCondition.TabStop = true;
            this.lnkAddSubCondition.Text = "Add sub-condition";
            this.ttMain.SetToolTip(this.lnkAddSubCondition, "Add a group of sub-conditions");
            this.lnkAddSubCondition.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkAddSubCondition_LinkClicked);
            this.lnkAddCondition.AutoSize = true;
            this.lnkAddCondition.Location = new Point(55, 30);
            this.lnkAddCondition.Name = "lnkAddCondition";
            this.lnkAddCondition.Size = new Size(72, 13);
            this.lnkAddCondition.TabIndex = 12;
            this.lnkAddCondition.TabStop = true;
            this.lnkAddCondition.Text = "Add condition";
            this.ttMain.SetToolTip(this.lnkAddCondition, "Add condition in the same level");
            this.lnkAddCondition.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkAddCondition_LinkClicked);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lnkAddCondition);
            this.Controls.Add(this.lnkAddSubCondition);
            this.Controls.Add(this.cmbLogical);
            this.Controls.Add(this.lnkLogical);
            this.Controls.Add(this.lnkRemove);
            this.Controls.Add(this.dtValues);
            this.Controls.Add(this.txtValues);
            this.Controls.Add(this.cmbValues);
            this.Controls.Add(this.cmbCompare);
            this.Controls.Add(this.cmbField);
            this.Controls.Add(this.lnkValues);
            this.Controls.Add(this.lnkCompare);
            this.Controls.Add(this.lnkField);
            this.Name = "ConditionItem";
            this.Size = new System.Drawing.Size(262, 143);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
