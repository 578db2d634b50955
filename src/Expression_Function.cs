/*
 * Wraps one NCalc expression given as text and adds custom functions for integer conversion, hex,
 * shifts, bitwise OR, truncating arithmetic, dotted strings and reading values from the program's
 * combo boxes, text boxes and other controls. The caller builds it with the format and fills
 * parameters from a data dictionary or a control dictionary. Is_Valid can then check that enough
 * parameters were supplied before one of the Return methods evaluates the expression. The custom
 * functions run only during evaluation and each evaluates its own arguments, so a parameter
 * holding a control reaches a function as the control object itself.
 */
using NCalc;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;


namespace WelvaTro
{
    class Expression_Function
    {

        /// <summary>
        /// Holds the parameters set by the two setters; Is_Valid counts them and the Return methods
        /// evaluate with them.
        /// </summary>
        Expression EXP;
        /// <summary>
        /// Kept so the setters can test which names appear in the text and Is_Valid can parse it
        /// again.
        /// </summary>
        private string EFormat = "";

        public Expression_Function(string eformat)
        {
            EFormat = eformat;
            EXP = new Expression(EFormat);
			// Function names are matched exactly and case-sensitively; a name matched by no branch
			// here leaves Result unset.
			EXP.EvaluateFunction += delegate(string name, FunctionArgs args)
			{
				if (name == "ToInt16")
				{
					// Parses through Int32 and then narrows, so in the default unchecked context
					// values beyond Int16 wrap: 40000 gives -25536. ToUInt16 below converts
					// directly and throws for out-of-range values instead.
					args.Result = (Int16)Convert.ToInt32(args.Parameters[0].Evaluate());
				}
				else if (name == "ToUInt16")
				{
					args.Result = Convert.ToUInt16(args.Parameters[0].Evaluate());
				}
				else if (name == "HexToInt16")
				{
					// Base-16 parsing reads the full 16-bit pattern as two's complement: "FFFF"
					// gives -1 and "7FFF" gives 32767.
					args.Result = Convert.ToInt16(args.Parameters[0].Evaluate().ToString(),16);
				}
                else if (name == "HexToInt32")
                {
                    args.Result = Convert.ToInt32(args.Parameters[0].Evaluate().ToString(), 16);
                }
                else if (name == "ToHex")
				{
					// X2 pads to at least two uppercase digits: 10 gives "0A" and 300 gives "12C".
					args.Result = (int.Parse(args.Parameters[0].Evaluate().ToString()).ToString("X2"));
				}
				else if (name == "ToSByte")
				{
                    // Range-checked as Int16, then narrowed, so 200 becomes -56.
                    args.Result = (SByte)Convert.ToInt16(args.Parameters[0].Evaluate().ToString());
                }
				else if (name == "ToByte")
				{
                    // Range-checked as UInt16, then narrowed, so 300 becomes 44.
                    args.Result = (byte)Convert.ToUInt16(args.Parameters[0].Evaluate().ToString());
                }				
                else if (name == "ToBool")
                {
                    int tmp = Convert.ToInt16(args.Parameters[0].Evaluate().ToString());
                    // Only positive values are true; 0 and negatives give false.
                    args.Result = tmp > 0;
                }
                else if (name == "X_leftshift8_or_Y")
				{
					int tmpx   = Convert.ToInt16(args.Parameters[0].Evaluate().ToString());
					int tmpy   = Convert.ToInt16(args.Parameters[1].Evaluate().ToString());
					// Puts X in the high byte: X 0x12 and Y 0x34 give 0x1234 (4660).
					args.Result = (tmpx<<8 | tmpy);
				}
                else if (name == "leftshift")
                {
                    var val = args.Parameters[0].Evaluate();
                    var obj = args.Parameters[1].Evaluate();
                    int digit = Convert.ToInt32(obj.ToString());
                    {
                        ulong tmp;
                        // Non-negative values go through ulong so the shift works on 64 unsigned
                        // bits. Negatives fall back to long, and text that is neither gives 0.
                        // leftshift(3,4) gives 48 as a ulong.
                        if (ulong.TryParse(val.ToString(), out tmp))
                        {
                            args.Result = tmp << digit;
                        }
                        else
                        {
                            long tmp2;
                            if (long.TryParse(val.ToString(), out tmp2))
                            {
                                args.Result = tmp2 << digit;
                            }
                            else
                            {
                                args.Result = 0;
                            }
                        }

                    }
                }
                else if (name == "rightshift")
                {
                    var val = args.Parameters[0].Evaluate();
                    var obj = args.Parameters[1].Evaluate();
                    int digit = Convert.ToInt32(obj.ToString());
                    {
                        ulong tmp;
                        // A negative value shifts arithmetically on long: rightshift(-16,2) gives
                        // -4.
                        if (ulong.TryParse(val.ToString(), out tmp))
                        {
                            args.Result = tmp >> digit;
                        }
                        else
                        {
                            long tmp2;
                            if (long.TryParse(val.ToString(), out tmp2))
                            {
                                args.Result = tmp2 >> digit;
                            }
                            else
                            {
                                args.Result = 0;
                            }
                        }

                    }
                }
                else if (name == "leftshift8")
				{
					// Unlike leftshift, the value must fit Int16 and the result is an int.
					int tmpx = Convert.ToInt16(args.Parameters[0].Evaluate().ToString());
					args.Result = (tmpx<<8);
				}
                else if (name == "OR")
                {
                    var val = args.Parameters[0].Evaluate();
                    var obj = args.Parameters[1].Evaluate();
                    ulong res;

                    // The result is ulong and negatives are reinterpreted as two's complement: -1
                    // becomes 18446744073709551615. An operand that is not an integer gives 0.
                    if (ulong.TryParse(val.ToString(), out res))
                    {
                        ulong tmp;
                        if (ulong.TryParse(obj.ToString(), out tmp))
                        {
                            args.Result = res | tmp;
                        }
                        else
                        {
                            long tmp2;
                            if (long.TryParse(obj.ToString(), out tmp2))
                            {
                                args.Result = res | (ulong)tmp2;
                            }
                            else
                            {
                                args.Result = 0;
                            }
                        }
                    }
                    else
                    {
                        long res2;
                        if (long.TryParse(val.ToString(), out res2))
                        {
                            ulong tmp;
                            if (ulong.TryParse(obj.ToString(), out tmp))
                            {
                                args.Result = ((ulong)res2) | tmp;
                            }
                            else
                            {
                                long tmp2;
                                if (long.TryParse(obj.ToString(), out tmp2))
                                {
                                    // Both operands are negative here, so the OR is done on long
                                    // before reinterpreting: -2 OR 1 gives -1 as a long.
                                    args.Result = (ulong)(res2 | tmp2);
                                }
                                else
                                {
                                    args.Result = 0;
                                }
                            }
                        }
                        else
                        {
                            args.Result = 0;
                        }
                    }
                }

                else if (name == "Multiplication" || name == "Multi")
				{
					float tmpx = Convert.ToSingle(args.Parameters[0].Evaluate().ToString());
					float tmpy = Convert.ToSingle(args.Parameters[1].Evaluate().ToString());
					// The product is truncated toward zero to int: 2.5 times 3 gives 7, and -2.5
					// times 3 gives -7.
					args.Result = (int)(tmpx * tmpy);
				}
				else if (name == "Division" || name == "Divi")
				{
					float tmpx = Convert.ToSingle(args.Parameters[0].Evaluate().ToString());
					float tmpy = Convert.ToSingle(args.Parameters[1].Evaluate().ToString());
					// The quotient is truncated the same way: 7 divided by 2 gives 3.
					args.Result = (int)(tmpx/tmpy);
				}
				else if (name == "ABS")
				{
					float tmpx = Convert.ToSingle(args.Parameters[0].Evaluate().ToString());
					// Returns a float, not an int like the two above.
					args.Result = Math.Abs(tmpx);
				}
				else if (name == "CalculatePhysical")
				{
					// The first argument must evaluate to a cTypeCodeComboBox, such as a control
					// passed in through SetParametersfromControls; any other value yields 0. The
					// result is rounded to 4 decimals and returned as float.
					var code = args.Parameters[0].Evaluate();
					float tmpx = Convert.ToSingle(args.Parameters[1].Evaluate().ToString());
					float tmpret = 0;
					var typeCombo = code as cTypeCodeComboBox;
					if(typeCombo != null){
						tmpret = (float)Math.Round(typeCombo.CalculatePhysical(tmpx),4);
					}
					args.Result = tmpret;
				}
				else if (name == "CalculateValue")
				{
					var code = args.Parameters[0].Evaluate();
					float tmpx = Convert.ToSingle(args.Parameters[1].Evaluate().ToString());
					float tmpret = 0;
					var typeCombo = code as cTypeCodeComboBox;
					if(typeCombo != null){
						tmpret = (float)Math.Round(typeCombo.CalculateValue(tmpx),4);
					}
					args.Result = tmpret;
				}
				else if (name == "CalculateFormatValue")
				{
					var code = args.Parameters[0].Evaluate();
					float tmpx = Convert.ToSingle(args.Parameters[1].Evaluate().ToString());
					string tmpret = "";
					var typeCombo = code as cTypeCodeComboBox;
					if(typeCombo != null){
						// Returns a string, which is empty when the argument is not a
						// cTypeCodeComboBox.
						tmpret = typeCombo.CalculateFormatValue(tmpx);
					}
					args.Result = tmpret;
				}
				else if (name == "CalculateMagnification")
				{
					var code = args.Parameters[0].Evaluate();
					float tmpret = 0;
					var typeCombo = code as cTypeCodeComboBox;
					if(typeCombo != null){
						// Unlike the neighbouring calculations, the magnification is not rounded.
						tmpret = typeCombo.CalculateMagnification();
					}
					args.Result = tmpret;
				}
				else if (name == "CalculatePhysicalWithUnit")
				{
					var code = args.Parameters[0].Evaluate();
					float tmpx = Convert.ToSingle(args.Parameters[1].Evaluate().ToString());
					string tmpret = "";
					var typeCombo = code as cTypeCodeComboBox;
					if(typeCombo != null){
						// The number rounded to 4 decimals is followed directly by the unit text,
						// with no space between.
						tmpret = Math.Round(typeCombo.CalculatePhysical(tmpx),4)+typeCombo.GetUnit();
					}
					args.Result = tmpret;
				}
				else if (name == "GetHexadecimalMin")
				{
					var obj = args.Parameters[0].Evaluate();
					var combo = obj as cTypeCodeComboBox;
					if(combo != null){
						args.Result = ((cTypeCodeComboBoxItem)combo.SelectedItem).Hexadecimal.Min;
					}
				}
				else if (name == "GetHexadecimalMax")
				{
					var obj = args.Parameters[0].Evaluate();
					var combo = obj as cTypeCodeComboBox;
					if(combo != null){
						args.Result = ((cTypeCodeComboBoxItem)combo.SelectedItem).Hexadecimal.Max;
					}
				}
				else if (name == "GetEngineeringMin")
				{
					var obj = args.Parameters[0].Evaluate();
					var combo = obj as cTypeCodeComboBox;
					if(combo != null){
						args.Result = ((cTypeCodeComboBoxItem)combo.SelectedItem).Engineering.Min;
					}
				}
				else if (name == "GetEngineeringMax")
				{
					var obj = args.Parameters[0].Evaluate();
					var combo = obj as cTypeCodeComboBox;
					if(combo != null){
						args.Result = ((cTypeCodeComboBoxItem)combo.SelectedItem).Engineering.Max;
					}
				}
				else if (name == "GetMin")
				{
					var obj = args.Parameters[0].Evaluate();
					var combo = obj as cTypeCodeComboBox;
					if(combo != null){
						args.Result = combo.GetMinValue();
					}
				}
				else if (name == "GetMax")
				{
					var obj = args.Parameters[0].Evaluate();
					var combo = obj as cTypeCodeComboBox;
					if(combo != null){
						args.Result = combo.GetMaxValue();
					}
				}
				else if (name == "GetZero")
				{
					var obj = args.Parameters[0].Evaluate();
					var combo = obj as cTypeCodeComboBox;
					if(combo != null){
						args.Result = combo.GetZeroOrMinValue();
					}
				}
				else if (name == "GetUnit")
				{
					var obj = args.Parameters[0].Evaluate();
					var combo = obj as cTypeCodeComboBox;
					if(combo != null){
						args.Result = combo.GetUnit();
					}
				}
				else if (name == "GetCode")
				{
					var obj = args.Parameters[0].Evaluate();
					var combo = obj as cTypeCodeComboBox;
					if(combo != null){
                        // GetCode accepts either combo type and gives 0 when nothing is selected
                        // or the argument is neither.
                        if (combo.SelectedItem != null)
                        {
                            args.Result = ((cTypeCodeComboBoxItem)combo.SelectedItem).Code;
                        }
                        else
                        {
                            args.Result = 0;
                        }
					}
					else
                    {
                        var combo2 = obj as cComboBox;
                        if (combo2 != null)
                        {
                            if (combo2.SelectedItem != null)
                            {
                                args.Result = ((cComboBoxItem)combo2.SelectedItem).Code;
                            }
                            else
                            {
                                args.Result = 0;
                            }
                        }
                        else
                        {
                            args.Result = 0;
                        }
                    }
                }
				else if (name == "GetValue")
				{
					var obj = args.Parameters[0].Evaluate();
					var txt = obj as cTextBox;
                    var lbl = obj as cLabel;
					if(txt != null){
						// A text box's text must parse as a float. The label branch below instead
						// falls back to 0 when parsing fails.
						args.Result =  float.Parse(txt.Text);
					}
                    else
                    {
                        if (lbl != null)
                        {
                            float value;
                            if (float.TryParse(lbl.Text, out value))
                            {
                                args.Result = value;
                            }
                            else
                            {
                                args.Result = 0f;
                            }
                        }
                        else
                        {
                            var nud = obj as cNumericUpDown;
                            if (nud != null)
                            {
                                // A numeric up-down returns its decimal Value, so the result type
                                // differs from the float of the text branches.
                                args.Result = nud.Value;
                            }
                            else
                            {
                                var chk = obj as cCheckBox;
                                if (chk != null)
                                {
                                    // A check box counts as 1 when checked and 0 otherwise.
                                    args.Result = chk.Checked ? 1 : 0;
                                }
                                else
                                {
                                    args.Result = 0;
                                }
                            }
                        }
                    }
				}
				else if (name == "ToFloat")
				{
					args.Result = Convert.ToSingle(args.Parameters[0].Evaluate().ToString());
				}
                else if (name == "StrInsDots")
                {
                    // The first argument is the string, and every later argument is an insert
                    // position counted in the string as already modified. StrInsDots("12345",1,3)
                    // first gives "1.2345", then "1.2.345".
                    string ret = args.Parameters[0].Evaluate().ToString();
                    foreach (Expression e in args.Parameters)
                    {
                        if (e != args.Parameters.First())
                        {
                            ret = ret.Insert(Int32.Parse(e.Evaluate().ToString()), ".");
                        }
                    }
                    args.Result = ret;
                }
            };
		}
        
        /// <summary>
        /// Copies the entries whose key occurs anywhere in the format text. This is a plain
        /// substring test, so key "A" also matches a format that mentions only "AB". Later calls
        /// overwrite values of the same name.
        /// </summary>
        public void SetParametersfromData(Dictionary<string, object> data)
        {
            foreach (var p in data)
            {
                if (EFormat.Contains(p.Key))
                {
                    EXP.Parameters[p.Key] = p.Value;
                }
            }
        }
        /// <summary>
        /// Stores the control object itself, which is what the control-reading functions above cast
        /// back.
        /// </summary>
        public void SetParametersfromControls(Dictionary<string,Control> controls)
        {
			foreach (var p in controls)
            {
                if (EFormat.Contains(p.Key))
                {
                    EXP.Parameters[p.Key] = p.Value;
                }
            }
        }
        /// <summary>
        /// Returns true when EXP holds at least as many parameters as the format needs. It compares
        /// counts only, not names.
        /// </summary>
        public bool Is_Valid()
        {
            int require_parameters = 0;
            {
                // A throwaway copy in which each function adds its arguments to the count and
                // never evaluates them, so only outermost calls count, and each parameter outside
                // a call counts once. f(a,b) + c needs 3. Calls and parameters stand for 1 there.
                Expression Checker = new Expression(EFormat);
                Checker.EvaluateFunction += delegate(string name, FunctionArgs args)
                {
                    require_parameters += args.Parameters.Length;
                    args.Result = 1;
                };
                Checker.EvaluateParameter += delegate(string name, ParameterArgs args)
                {
                    require_parameters++;
                    args.Result = 1;
                };
                Checker.Evaluate();
            }
            
			// For f(a,b) + c, setting only a and b gives 2 < 3, so the result is false.
			if(EXP.Parameters.Count < require_parameters) {
                return false;
            }
            return true;
        }
        
        public object ReturnObject()
        {
            // Evaluates with the parameters currently set; the custom functions run at this point.
            return EXP.Evaluate();
        }
        public string ReturnString()
        {
            return EXP.Evaluate().ToString();
        }
        public string ReturnFloat()
        {
            // The float is formatted with the current culture.
            return Convert.ToSingle(EXP.Evaluate()).ToString();
        }
        public string ReturnInt16()
        {
            // Convert.ToInt16 rounds a fractional result to the nearest even integer (2.5 gives 2,
            // 3.5 gives 4) and throws if the value is outside Int16.
            Int16 ret = Convert.ToInt16(EXP.Evaluate());
            return ret.ToString();
        }
        public string ReturnBool()
        {
            // Nonzero numbers give "True" and zero gives "False".
            return Convert.ToBoolean(EXP.Evaluate()).ToString();
        }
    }
}
