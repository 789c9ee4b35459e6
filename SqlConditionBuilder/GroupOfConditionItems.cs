/*
 * A user control that holds a bracketed group of ConditionItem controls inside grpSubItems, plus
 * an optional AND/OR connector shown as a link that turns into a drop-down when clicked. Items are
 * added empty or rebuilt from XML child nodes. Adding an item makes the previous last item show
 * its own connector, and removing one hides the connector of the new last item, so connectors
 * appear only between items. The children's resize, add and remove events all lead to
 * RecalculatePositions, which stacks the children and resizes the group box and this control.
 * GetSQLCondition and ToXml walk the children in control order and add this group's connector when
 * it is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ElneFen;
using System.Xml;

namespace SqlConditionBuilder
{
    public partial class GroupOfConditionItems : UserControl
    {
        ElneFen.SyvonixDAL.IDbTable _Table;
        /// <summary>
        /// True while a constructor runs, so cmbLogical_SelectedIndexChanged ignores selection
        /// changes caused by data binding or by loading XML.
        /// </summary>
        bool _IsLoading = true;
        /// <summary>
        /// Holds the connector value with its padding spaces, e.g. " OR ", and is empty while the
        /// connector is hidden.
        /// </summary>
        string _strLogical = string.Empty;
        const string XmlRoot = "Conditions";
        const string XmlLogic = "Logic";
        /// <summary>
        /// Both events start with an empty delegate, so they can be raised without a null check.
        /// </summary>
        public event ValuesClickHandler OnValuesClick = delegate { };
        public event EventHandler OnRemove = delegate { };    
 
        /// <summary>
        /// Does not call Init, so this instance has no table, no connector list and no condition
        /// items.
        /// </summary>
        public GroupOfConditionItems()
        {
            InitializeComponent();
            Translations.TranslateForm(this);
			_IsLoading = false;
        }

        /// <summary>
        /// Builds a group that starts with one empty condition and no connector shown.
        /// </summary>
        public GroupOfConditionItems(ElneFen.SyvonixDAL.IDbTable TableStructure)
            : base()
        {
            _IsLoading = true;
            _strLogical = string.Empty;
            Init(TableStructure);
            AddCondition();
            _IsLoading = false;
        }
        /// <summary>
        /// Rebuilds a group from a Conditions element. A Logic child restores the connector, and
        /// every other child becomes a ConditionItem, added in document order.
        /// </summary>
        public GroupOfConditionItems(ElneFen.SyvonixDAL.IDbTable TableStructure, XmlNode Node)
            : base()
        {
            _IsLoading = true;
            _strLogical = string.Empty;
            Init(TableStructure);
            for (int i = 0; i < Node.ChildNodes.Count;i++ )
            {
                XmlNode node = Node.ChildNodes[i];
                if (node.Name == XmlLogic)
                {
                    // Combo values are stored with spaces around them, so the trimmed XML text is
                    // padded again: "OR" becomes " OR ", which matches the second item's value.
                    cmbLogical.SelectedValue = " " + node.InnerText.Trim() + " ";
                    // _IsLoading is still true here, so the SelectedIndexChanged handler returns
                    // early: the link shows the loaded value from here, and DisplayLogical copies
                    // it into _strLogical.
                    lnkLogical.Text = ((ComboBoxItem)cmbLogical.SelectedItem).Text;
                    DisplayLogical();
                }
                else
                AddCondition(node);
            }
            _IsLoading = false;
        }
        void Init(ElneFen.SyvonixDAL.IDbTable TableStructure)
        {
            InitializeComponent();
            Translations.TranslateForm(this);
            // The control starts at zero height, and RecalculatePositions and DisplayLogical size
            // it from there.
            Height = 0;
            _Table = TableStructure;
            // Each ComboBoxItem pairs the padded SQL value with its translated display text.
            System.Collections.ArrayList listLogical = new System.Collections.ArrayList();
            listLogical.Add(new ComboBoxItem(" AND ", Translations.t("ItemAND")));
            listLogical.Add(new ComboBoxItem(" OR ", Translations.t("ItemOR")));
            cmbLogical.DisplayMember = ComboBoxItem.DISPLAY_MEMBER;
            cmbLogical.ValueMember = ComboBoxItem.VALUE_MEMBER;
            cmbLogical.DataSource = listLogical;
            // Selects AND by default. Callers set _IsLoading to true before Init, so the change
            // handler does nothing here.
            cmbLogical.SelectedIndex = 0;
            cmbLogical.Width = 100;
            lnkLogical.Text = ((ComboBoxItem)cmbLogical.Items[0]).Text;
        }
        public void AddCondition()
        {
            AddCondition(null);
        }
        public void DisplayLogical()
        {
            // The visibility guard stops repeated calls from adding the 10-pixel margin and the
            // link height more than once.
            if ((lnkLogical.Visible) || (cmbLogical.Visible)) return;
            Height+=lnkLogical.Height+10;
            lnkLogical.Visible = true;
            _strLogical = cmbLogical.SelectedValue.ToString();
            Update();
        }
        public void HideLogical()
        {
            // Undoes DisplayLogical: it removes the same height and clears _strLogical, so
            // GetSQLCondition and ToXml leave the connector out.
            if ((!lnkLogical.Visible) && (!cmbLogical.Visible)) return;
            lnkLogical.Visible = false;
            cmbLogical.Visible = false;
            Height -= lnkLogical.Height + 10;
            _strLogical = string.Empty;
            Update();
        }
        public string GetSQLCondition()
        {
            // Joins the children's conditions with no separator inside one pair of parentheses,
            // then adds the connector if it is shown, giving for example "(…) OR ".
            string condition = "(";
            for (int i = 0; i < grpSubItems.Controls.Count; i++)
            {
                // The cast relies on grpSubItems holding only ConditionItem controls, which
                // AddCondition adds.
                ConditionItem cond = (ConditionItem)grpSubItems.Controls[i];
                condition += cond.GetSQLCondition();
            }
            condition += ")";
            if ((lnkLogical.Visible) || (cmbLogical.Visible)) condition += _strLogical;
            return condition;
        }
        public string ToXml()
        {
            string xml = "<" + XmlRoot + ">";
            for (int i = 0; i < grpSubItems.Controls.Count; i++)
            {
                ConditionItem cond = (ConditionItem)grpSubItems.Controls[i];
                xml += cond.ToXml();
            }
            // Writes the padded value. The XML constructor trims and pads it again, and it accepts
            // the Logic element in any position.
            if ((lnkLogical.Visible) || (cmbLogical.Visible)) xml += "<"+ XmlLogic +">" + _strLogical + "</"+ XmlLogic +">";
            xml += "</" + XmlRoot + ">";
            return xml;
        }
        private void lnkLogical_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Puts the drop-down exactly where the link was, so the two swap in place.
            cmbLogical.Top = lnkLogical.Top;
            cmbLogical.Left = lnkLogical.Left;
            cmbLogical.Visible = true;
            lnkLogical.Visible = false;
        }

        private void cmbLogical_SelectedIndexChanged(object sender, EventArgs e)
        {
            // After a user choice, updates the link text and the stored value, then shows the link
            // again.
            if (_IsLoading) return;
            lnkLogical.Text = ((ComboBoxItem)cmbLogical.SelectedItem).Text;
            _strLogical = cmbLogical.SelectedValue.ToString();
            cmbLogical.Visible = false;
            lnkLogical.Visible = true;
        }
        void AddCondition(XmlNode node)
        {
            // The current last item shows its connector, so it is joined to the item being added.
            if (grpSubItems.Controls.Count > 0) ((ConditionItem)grpSubItems.Controls[grpSubItems.Controls.Count - 1]).DisplayLogical();
            ConditionItem item = node == null ? new ConditionItem(_Table) : new ConditionItem(_Table, node);
            item.Resize+=new EventHandler(Item_Resize);
            item.OnAddCondition+=new EventHandler(Item_OnAddCondition);
            item.OnRemove += new EventHandler(Item_OnRemove);
            item.OnValuesClick += new ValuesClickHandler(Item_OnValuesClick);
            item.Left = 5;
            // This position is only provisional, because RecalculatePositions sets Top again right
            // after.
            item.Top = grpSubItems.Height + 10;
            grpSubItems.Controls.Add(item);
            RecalculatePositions();
        }

        void Item_OnAddCondition(object sender, EventArgs e)
        {
            AddCondition();
        }
        void Item_OnRemove(object sender, EventArgs e)
        {
            ConditionItem item = (ConditionItem)sender;
            // If other items remain, the new last item hides its connector because nothing follows
            // it. If none remain, OnRemove tells the parent to drop this empty group.
            grpSubItems.Controls.Remove(item);
            item.Dispose();
            if (grpSubItems.Controls.Count>0) 
            {
                ((ConditionItem)grpSubItems.Controls[grpSubItems.Controls.Count-1]).HideLogical();
                RecalculatePositions();
            }
            else OnRemove(this, new EventArgs());
        }
        void Item_OnValuesClick(object sender, ref ValuesClickEvent e)
        {
            // The event is passed by ref, so changes made by the outer handler reach the item that
            // raised it.
            OnValuesClick(sender, ref e);
        }
        void Item_Resize(object sender, EventArgs e)
        {
            RecalculatePositions();
        }
        void RecalculatePositions()
        {
            // Stacks the children 5 pixels apart, starting at 10. For example, heights 30 and 40
            // give tops 10 and 45 and nBottom 90. The group box height becomes 100, and Height
            // becomes 100 plus the link height if the link is visible, plus 15.
            int nSum=10;
            int nBottom = 0;
            int width = 0;
            for (int i = 0; i < grpSubItems.Controls.Count; i++)
            {
                Control c = grpSubItems.Controls[i];
                c.Top = nSum;
                nSum += c.Height + 5;
                nBottom = c.Top + c.Height + 5;
                if (width < c.Width) width = c.Width;
                c.Update();
            }
            // With no children, the group box is hidden at zero height, and the width falls back
            // to the link's width.
            if ((nBottom == 0) || (width == 0))
            {
                grpSubItems.Height = 0;
                grpSubItems.Visible = false;
            }
            else
            {
                grpSubItems.Height = nBottom+10;
                grpSubItems.Width = width + 10;
                grpSubItems.Visible = true;
                grpSubItems.Update();
            }
            lnkLogical.Top = grpSubItems.Top + grpSubItems.Height + 5;
            lnkLogical.Update();
            int linkLabelHeight = (lnkLogical.Visible) ? lnkLogical.Height : 0;
            Height = grpSubItems.Height + linkLabelHeight + 15;
            Width = (width == 0) ? lnkLogical.Width + 5: grpSubItems.Width + 5;
            Update();
        }
    }
}
