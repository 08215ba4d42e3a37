/*
 * Hosts two tools: a running-total calculator on the first tab and a unit-of-measure converter on
 * the second. Every calculator button goes through btn_Click, which folds the typed number into
 * _result using the operation pending in _lastoperation (via CalculateResult) and then records the
 * newly pressed operator, so each operator applies to the number typed after it. The first time
 * the converter tab is selected, the unit list for ItemCode and UomType is fetched from the
 * server, cached in _list and used to fill the From and To boxes. A conversion writes its outcome
 * into _result, and the caller reads _result, or the typed entry, through the Result property.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CylaLia.WebAPI.Model.BusinessItem;

namespace CylaLia.Controls.Forms
{
    public partial class CalculatorForm : Form
    {
        /// <summary>
        /// Running total shared by both tabs; btnUnitRecalculate_Click also overwrites it with the
        /// converted quantity.
        /// </summary>
        private double _result;
        /// <summary>
        /// Operation that CalculateResult applies to _result and the next entry; None and Clear
        /// both fall through to its default branch.
        /// </summary>
        private OperationEnum _lastoperation = OperationEnum.None;
        /// <summary>
        /// Units returned by the server; null until the first successful fetch, and once set the
        /// fetch is never repeated.
        /// </summary>
        private SimpleBusinessItem[] _list;

     

       

        public CalculatorForm()
        {
            InitializeComponent();
            // Must come after InitializeComponent, because tbxDigits is created there.
            this.tbxDigits.TextAlign = HorizontalAlignment.Right;
        }



        /// <summary>
        /// Shared handler for the digit, dot, operator and = buttons; it switches on the control
        /// Name, so any button whose Name matches no case lands in the default branch and has its
        /// Text appended as a digit.
        /// </summary>
        private void btn_Click(object sender, EventArgs e)
        {
            var o = sender as Button;
            var current = 0.0;
            if (!string.IsNullOrEmpty(tbxDigits.Text))
            {
                // An empty entry counts as 0, which matters for the divide guard and for the
                // Result case in CalculateResult.
                current = double.Parse(this.tbxDigits.Text);
            }
            switch (o.Name)
            {
                case "btnAdd":

                    _result = CalculateResult(_result, current);
                    this.lblOperations.Text = _result + " + ";
                    ClearDigits();
                    _lastoperation = OperationEnum.Add;

                    break;
                case "btnSubstract":
                    _result = CalculateResult(_result, current);
                    this.lblOperations.Text = _result + " - ";
                    ClearDigits();
                    _lastoperation = OperationEnum.Substract;
                    break;
                case "btnMultiply":
                    _result = CalculateResult(_result, current);
                    this.lblOperations.Text = _result + " * ";
                    ClearDigits();
                    _lastoperation = OperationEnum.Multiply;
                    break;
                case "btnDivide":
                    // A zero or empty entry clears the label and entry but leaves _result and
                    // _lastoperation unchanged, so pressing / straight after another operator only
                    // clears the screen.
                    if (current == 0)
                    {
                        this.lblOperations.Text = "";
                        ClearDigits();
                        break;
                    }
                    _result = CalculateResult(_result, current);
                    this.lblOperations.Text = _result + " / ";
                    ClearDigits();
                    _lastoperation = OperationEnum.Divide;
                    break;
                case "btnResult":
                    // Example: type 5 and press + (None, so _result = 5, label "5 + "), then type
                    // 3 and press = (Add, so 5 + 3 = 8, label "8").
                    _result = CalculateResult(_result, current);
                    _lastoperation = OperationEnum.Result;
                    this.lblOperations.Text = _result.ToString();
                    // The entry box is filled with the total and then emptied at once by
                    // ClearDigits, so it ends up blank and the total stays visible only in the
                    // label.
                    this.tbxDigits.Text = _result.ToString();
                    ClearDigits();
                    break;
                case "btnDot":
                    // Allows at most one dot, and turns an empty entry into "0." so the text still
                    // parses.
                    if (string.IsNullOrEmpty(tbxDigits.Text))
                    {
                        tbxDigits.Text += "0.";
                    } else if (!tbxDigits.Text.Contains("."))
                    {

                        tbxDigits.Text += ".";
                    }
                    break;
                default:
                    // A lone "0" is replaced rather than extended, so pressing 7 after "0" gives
                    // "7" and not "07".
                    if (this.tbxDigits.Text.Equals("0", StringComparison.OrdinalIgnoreCase))
                    {
                        this.tbxDigits.Text = "";
                    }

                    this.tbxDigits.Text += o.Text;
                    break;
            }
        }

        /// <summary>
        /// Combines the stored total with the new entry according to _lastoperation and returns the
        /// new total without changing any field.
        /// </summary>
        private double CalculateResult(double first, double second)
        {
            double result = 0;
            switch (_lastoperation)
            {
                case OperationEnum.Add:
                    result = first + second;
                    break;
                case OperationEnum.Substract:
                    result = first - second;
                    break;
                case OperationEnum.Multiply:
                    result = first * second;
                    break;
                case OperationEnum.Divide:
                    // A zero divisor leaves result at its starting value of 0.
                    if (second != 0)
                    {
                        result = first / second;
                    }
                    break;
                case OperationEnum.Result:
                    // After =, typing a new number and pressing an operator starts over from that
                    // number; if the entry is empty or 0 the previous total carries on. Example:
                    // total 8, press + with nothing typed, and 8 is kept.
                    if (second == 0)
                    {
                        result = first;
                    }
                    else
                    {
                        result = second;
                    }
                    break;
                default:
                    // None and Clear take the entry itself as the new total, which starts a fresh
                    // calculation.
                    result = second;

                    break;
            }
            return result;
        }

        void ClearDigits()
        {
            this.tbxDigits.Text = "";
            // Moves focus back to the entry box so keyboard typing can go on straight after a
            // button click.
            this.tbxDigits.Focus();

        }

        private void tbxDigits_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void tbxDigits_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Marks any keystroke other than a digit or '.' as handled, so it never reaches the
            // box.
            e.Handled = !Char.IsDigit(e.KeyChar) && e.KeyChar != '.';
        }

        private void btnClear_Click(object sender, EventArgs e)
        {


            ClearDigits();
            this.lblOperations.Text = "";
            _result = 0.0;
            // Clear behaves like None in CalculateResult, so the next operator takes the entry as
            // the new total.
            _lastoperation = OperationEnum.Clear;
        }

        public double Result
        {
            get {
             
                // When no total has been built (or it came out as 0) but something is typed, the
                // typed number is returned instead; if NumberParser throws, the exception is
                // swallowed and _result is returned.
                if (_result == 0 && !string.IsNullOrEmpty(tbxDigits.Text))
                {
                    try
                    {
                        return WebAPI.Model.NumberParser.ParseToDouble(tbxDigits.Text);

                    }
                    catch
                    {
                    }
                }
                return _result;
            }
        }

        private void CalculatorForm_Load(object sender, EventArgs e)
        {
            var screen = Screen.PrimaryScreen.Bounds.Size;
            var formsize = this.Size;
            // Centres the form on the primary screen with integer halves. Example: screen width
            // 1920 and form width 174 give x = 960 − 87 = 873.
            var x = screen.Width / 2 - formsize.Width / 2;
            var y = screen.Height / 2 - formsize.Height / 2;
            this.Location = new Point(x, y);
        }

        private void lblOperations_Click(object sender, EventArgs e)
        {

        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs on every tab change in either direction, copying the current calculator value
            // into the converter quantity.
            tbxUomConverterQty.Text = this.Result.ToString();
            if (tabControl1.SelectedIndex == 1)
            {
                // If the request does not return Ok, _list stays null and the fetch is tried again
                // on the next switch to this tab.
                if (_list == null)
                {
                    var ServerConnection = OpenNETCF.IoC.RootWorkItem.Services.Get<global::CylaLia.Connection.ServerConnection>();
                    // ItemCode and UomType are placed into the query string exactly as they are.
                    var apiResult = ServerConnection.Get(string.Format("api/items/uoms/?itemCode={0}&uomType={1}", ItemCode, UomType));
                    if (apiResult.StatusCode == global::CylaLia.Connection.ConnectionResultCode.Ok)
                    {
                        var res = Newtonsoft.Json.JsonConvert.DeserializeObject<SimpleBusinessItem[]>(apiResult.ResponseContent);

                        _list = res;
                        // Units with a negative UomEntry are handled specially: -3 limits the To
                        // list, while -2 (type P) or -1 (type S) limits the From list.
                        var countPackUoM = res.Count(uom => uom.Header.GetValue<int>("UomEntry") < 0);
                        if (countPackUoM > 0)
                        {
                            // If a -3 unit exists, To holds only that unit and it is selected;
                            // otherwise To lists every unit, including ones with an empty code.
                            var alt = res.FirstOrDefault(uom => uom.Header.GetValue<int>("UomEntry") == -3);
                            if (alt == null)
                            {
                                foreach (var un in res)
                                {
                                    this.cmbUnitTo.Items.Add(un.Header["UomCode"]);
                                }

                            }
                            else
                            {
                                this.cmbUnitTo.Items.Add(alt.Header["UomCode"]);
                                this.cmbUnitTo.SelectedIndex = 0;
                            }

                            // UomType is compared without regard to case; any type other than P or
                            // S lists every unit with a non-empty code in From.
                            if (!string.IsNullOrEmpty(UomType) && UomType.Equals("P",StringComparison.OrdinalIgnoreCase))
                            {
                                var bs = res.FirstOrDefault(uom => uom.Header.GetValue<int>("UomEntry") == -2);
                                if (bs == null)
                                {
                                    foreach (var un in res)
                                    {
                                        this.cmbUnitFrom.Items.Add(un.Header["UomCode"]);
                                    }
                                    if (this.cmbUnitFrom.Items.Count > 0)
                                    {
                                        this.cmbUnitFrom.SelectedIndex = 0;
                                    }

                                }
                                else
                                {
                                    this.cmbUnitFrom.Items.Add(bs.Header["UomCode"]);
                                    this.cmbUnitFrom.SelectedIndex = 0;
                                }
                            } else 

                            if (!string.IsNullOrEmpty(UomType) && UomType.Equals("S", StringComparison.OrdinalIgnoreCase))
                            {
                                var bs = res.FirstOrDefault(uom => uom.Header.GetValue<int>("UomEntry") == -1);
                                if (bs == null)
                                {
                                    foreach (var un in res)
                                    {
                                        this.cmbUnitFrom.Items.Add(un.Header["UomCode"]);
                                    }


                                }
                                else
                                {
                                    this.cmbUnitFrom.Items.Add(bs.Header["UomCode"]);
                                    this.cmbUnitFrom.SelectedIndex = 0;
                                }
                            } else { 

                            foreach (var un in res)
                            {
                                if (!string.IsNullOrEmpty(un.Header.GetValue<string>("UomCode")))
                                {

                                    this.cmbUnitFrom.Items.Add(un.Header["UomCode"]);
                                }
                            }
                            if (this.cmbUnitFrom.Items.Count > 0)
                            {
                                this.cmbUnitFrom.SelectedIndex = 0;
                            }
                            }



                        }
                        else
                        {
                            // With no negative entries, both boxes get every unit that has a
                            // non-empty code, and neither box is preselected here.
                            foreach (var un in res)
                            {
                                if (!string.IsNullOrEmpty(un.Header.GetValue<string>("UomCode")))
                                {

                                    this.cmbUnitFrom.Items.Add(un.Header["UomCode"]);
                                    this.cmbUnitTo.Items.Add(un.Header["UomCode"]);
                                }
                            }
                        }
                        // Preselects ItemUomCode in To when it is listed; IndexOf finds it only if
                        // a stored header value equals that string.
                        if (this.cmbUnitTo.Items.Count > 0)
                            if (!string.IsNullOrEmpty(this.ItemUomCode))
                            {
                                var index = this.cmbUnitTo.Items.IndexOf(this.ItemUomCode);
                                if (index >= 0)
                                {
                                    this.cmbUnitTo.SelectedIndex = index;
                                }
                            }

                    }
                }
            }
        }

        private void btnUnitRecalculate_Click(object sender, EventArgs e)
        {
            // Does nothing until units are loaded, both units are chosen and a quantity is
            // entered.
            if (_list == null || this.cmbUnitFrom.SelectedItem == null ||
                this.cmbUnitTo.SelectedItem == null) return;
            var fromUnitCode = this.cmbUnitFrom.SelectedItem.ToString();
            var toUnitCode = this.cmbUnitTo.SelectedItem.ToString();
            if (string.IsNullOrEmpty(fromUnitCode)
                || string.IsNullOrEmpty(toUnitCode)
                || string.IsNullOrEmpty(this.tbxUomConverterQty.Text))
            {
                return;
            }

            var fromUn = this._list.FirstOrDefault
                (un => un.Header.GetValue<string>("UomCode").Equals(fromUnitCode, StringComparison.OrdinalIgnoreCase));
            var toUn = this._list.FirstOrDefault
                (un => un.Header.GetValue<string>("UomCode").Equals(toUnitCode, StringComparison.OrdinalIgnoreCase));
            var inputQty = CylaLia.WebAPI.Model.NumberParser.ParseToDouble(this.tbxUomConverterQty.Text);
            // The quantity is converted to base units and then into the target unit. Example: from
            // BaseQty 12 / AltQty 1 with quantity 2 gives 24 base units; to BaseQty 6 / AltQty 1
            // then gives 24 / 6 = 4.
            var fromRatio = (fromUn.Header.GetValue<Double>("BaseQty") / fromUn.Header.GetValue<Double>("AltQty"));
            var translatedInBaseQut = fromRatio * inputQty;
            var toDenominator = (toUn.Header.GetValue<Double>("BaseQty") / toUn.Header.GetValue<Double>("AltQty"));
            var result = translatedInBaseQut / toDenominator;
            this.lblUomConverterResult.Text = result.ToString();
            // Storing the outcome in _result makes it the value returned by Result.
            _result = result;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {

        }

        private void tbpUnitCalculator_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// ItemCode and UomType make up the unit request, and ItemUomCode is the unit preselected
        /// in To; all three are read when the converter tab is first opened, so set them before
        /// that.
        /// </summary>
        public string ItemCode { get; set; }
        public string UomType { get; set; }
        public string ItemUomCode { get; set; }
    }
}
