/*
 * Shows a read-only report for one schedule item: the title carries the row name (or "Query") and
 * the start and end times, the top pane holds the plain-text details, and an optional query pane
 * sits below. The constructor takes one of three paths. Prebuilt RTF details fill the formatted
 * tab. A running query item gets both tabs filled and coloured token by token. Any other item
 * collapses the lower pane. All content is set during construction and nothing updates it later.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using Microsoft.Msagl.GraphViewerGdi;

using SC = System.ComponentModel;

using ValraRen.Obvobex.ScheduleMonitor;

using SMDM = ValraRen.Obvobex.ScheduleMonitor.DataModel;

using DataModel = ValraRen.Obvobex.ScheduleMonitor.DataModel;
using Generic = ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using Specific = ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using System.Drawing.Printing;
using System.Linq.Expressions;

namespace ValraRen.Obvobex.ScheduleMonitor
{
    public partial class RunReportForm : Form
    {
        /// <summary>
        /// Item being reported; read only by the constructor.
        /// </summary>
        private Generic.Item _Item;

        public RunReportForm( Generic.Item Item )
        {
            InitializeComponent();

            this.Icon = Resources.Resources.TheEye;
            
            this._Item = Item;

            // Row may be null, and then the title falls back to "Query"; both times are written
            // year first in 24-hour form.
            this.Text = $@"Run Report for {(this._Item.Row != null ? this._Item.Row.Name : "Query")} ({this._Item.Start:yyyy/MM/dd HH:mm:ss} - {this._Item.End:yyyy/MM/dd HH:mm:ss})";

            // Right-hand details are added after a blank line only when they are non-empty;
            // otherwise only the left-hand details show.
            if ( string.IsNullOrEmpty(this._Item.DetailsRight))
            {
                this.DetailsTextBox.Text = this._Item.DetailsLeft;
            }
            else
            {
                this.DetailsTextBox.Text = this._Item.DetailsLeft + "\r\n\r\n" + this._Item.DetailsRight;
            }

            var RtfDetails = Item.RtfDetails;

            // RTF details take precedence: the early return skips the query branch even when the
            // item is a RunningQueryItem.
            if (!string.IsNullOrEmpty(RtfDetails))
            {
                this.QueryStatementTextBox.Rtf = RtfDetails;
                this.QueryTabControl.Visible = true;
                this.RunReportSplitContainer.Panel2Collapsed = false;
                return;
            }

            if (this._Item is Specific.RunningQueryItem)
            {
                var Query = this._Item as Specific.RunningQueryItem;

                // Carriage returns are removed so that parser offsets computed on this string
                // match positions in the box, which stores each line break as one character.
                var FormattedQuery = Query.SqlQuery.Replace("\r", "");

                // Mono drops selection colours and fonts set before a box has its handle: create both.
                _ = this.RawQueryTextBox.Handle;
                _ = this.QueryStatementTextBox.Handle;
                this.RawQueryTextBox.Font = new Font( "Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                this.RawQueryTextBox.Text = FormattedQuery;
                // The whole text is reset to the form colour and the plain font first, so
                // characters outside every token keep that look.
                this.RawQueryTextBox.SelectionStart = 0;
                this.RawQueryTextBox.SelectionLength = this.RawQueryTextBox.Text.Length;
                this.RawQueryTextBox.SelectionColor = this.ForeColor;
                this.RawQueryTextBox.SelectionFont = this.RawQueryTextBox.Font;

                // Colorize Query
                if (Query.Tokens != null)
                {
                    // The raw text is parsed again here; Query.Tokens only decides whether any
                    // colouring happens.
                    var Parser = new SqlColorizer();

                    var Tokens = Parser.Parse(FormattedQuery);

                    foreach (var Token in Tokens.Values)
                    {
                        this.RawQueryTextBox.SelectionStart = Token.Start;
                        // Token.End is inclusive, so a token spanning 10 to 15 selects 6
                        // characters.
                        this.RawQueryTextBox.SelectionLength = Token.End - Token.Start + 1;
                        this.RawQueryTextBox.SelectionColor = Token.Color;
                        // The token's style is applied on top of the current selection font,
                        // keeping its family and size.
                        this.RawQueryTextBox.SelectionFont = new Font(this.RawQueryTextBox.SelectionFont, Token.FontStyle);
                    }
                }

                // The selection is cleared so the box opens with no highlighted text.
                this.RawQueryTextBox.SelectionStart = 0;
                this.RawQueryTextBox.SelectionLength = 0;

                this.QueryStatementTextBox.Text = Query.FormattedQuery;
                this.QueryStatementTextBox.SelectionStart = 0;
                this.QueryStatementTextBox.SelectionLength = this.QueryStatementTextBox.Text.Length;
                this.QueryStatementTextBox.SelectionColor = this.ForeColor;
                this.QueryStatementTextBox.SelectionFont = new Font(this.QueryStatementTextBox.SelectionFont, FontStyle.Regular);

                // Colorize Query
                if (Query.Tokens != null)
                {
                    // The stored tokens are applied to Query.FormattedQuery, and their offsets are
                    // taken as positions in that text.
                    foreach (var Token in Query.Tokens.Values)
                    {
                        this.QueryStatementTextBox.SelectionStart = Token.Start;
                        this.QueryStatementTextBox.SelectionLength = Token.End - Token.Start + 1;
                        this.QueryStatementTextBox.SelectionColor = Token.Color;
                        this.QueryStatementTextBox.SelectionFont = new Font(this.QueryStatementTextBox.SelectionFont, Token.FontStyle);
                    }
                }

                this.QueryStatementTextBox.SelectionStart = 0;
                this.QueryStatementTextBox.SelectionLength = 0;

                this.QueryTabControl.Visible = true;
                this.RunReportSplitContainer.Panel2Collapsed = false;

                return;
            }

            // With neither RTF nor a running query, the tabs are hidden and the details pane fills
            // the form.
            this.QueryTabControl.Visible = false;
            this.RunReportSplitContainer.Panel2Collapsed = true;

        }
    }
}
