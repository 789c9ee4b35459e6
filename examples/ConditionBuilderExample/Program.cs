// Example host of the SqlConditionBuilder control: a condition built over the cases table of a
// list, and the SQL it gives.
using System;
using System.Drawing;
using System.Windows.Forms;
using ElneFen;

namespace ConditionBuilderExample
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Form form = new Form { Text = "SQL condition builder", Size = new Size(900, 500), AutoScroll = true };
			SqlConditionBuilder.SqlConditionBuilder builder = new SqlConditionBuilder.SqlConditionBuilder { Location = new Point(10, 10) };
			TextBox sql = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Bottom, Height = 60 };
			Button show = new Button { Text = "Show SQL", Dock = DockStyle.Bottom };
			show.Click += delegate { sql.Text = builder.GetSQLSelect() + Environment.NewLine + builder.GetSQLSelectCount(); };
			form.Controls.Add(builder);
			form.Controls.Add(show);
			form.Controls.Add(sql);
			builder.Init(ListFactory.GetListStructure()[ListFactory.ListTableName]);
			Application.Run(form);
		}
	}
}
