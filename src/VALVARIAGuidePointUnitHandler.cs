using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using BelneLia.TorroRex.GridControls;
using BelneLia.TorroRex.GridControls.Bindings;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.Utility;

namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// Converts a grid cell's text value between units when the user picks another unit. Only a
    /// GridControlCell whose row carries a tagged VALVARIADataRecord is handled; anything else
    /// returns false and the cell is left unchanged.
    /// </summary>
    public class VALVARIAGuidePointUnitHandler : VALVARIAUnitDataHandler // Currently handle the Guide Points table\Low High Table and Properties table\Pour, cloud
    {
        /// <summary>
        /// Convert the old value of currentselunit to new value of currenetunit
        /// </summary>
        /// <param name="currentselunit">currentselunit value of new unitvalue</param>
        /// <param name="PropertyUnits">Property Units value</param>
        /// <param name="adorningControl">currentcell</param>
        /// <returns>if convertion done then returns true otherwise false</returns>
        public override bool DoConvert(IValvariaUnitValue currentselunit, IEnumerable<IValvariaUnitValue> PropertyUnits, Control adorningControl, VALVARIADataTag datatag)
        {
            GridControlCell iGridControlCell = adorningControl as GridControlCell;
            if (iGridControlCell == null)
            {
                return false;
            }

            BindingDataRow bRow = iGridControlCell.Cell.Row as BindingDataRow;
            VALVARIADataRecord record = bRow.DataItem as VALVARIADataRecord;
            if (record == null || record.Tag == null)
            {
                return false;
            }

            VALVARIADataTag datatagref = datatag;
            if (datatagref == null)
            {
                return false;
            }

            VALVARIAPropertyParameter propertyParameter = datatagref.PropertyParameter;
            IValvariaUnitValue oldUnitValue = default(IValvariaUnitValue);
            // For curve sources, the cell's own tag replaces the passed tag. If the units differ,
            // this branch returns on its own, with true only when the cell value parses as a
            // number.
            if (datatagref.Source == VALVARIAGridDataSource.Curve || datatagref.Source == VALVARIAGridDataSource.NonEditableCurve)
            {
                datatagref = iGridControlCell.Cell.Tag as VALVARIADataTag;
                propertyParameter = datatagref.PropertyParameter;
                oldUnitValue = PropertyUnits.FirstOrDefault(u => u.Name.Equals(propertyParameter.UnitValue));
                if (!oldUnitValue.Name.Equals(currentselunit.Name))
                {
                    double outval = 0;
                    if (iGridControlCell.Cell.Value != null && double.TryParse(iGridControlCell.Cell.Value.ToString(), out outval))
                    {
                        // The cell value is taken as being in the newly selected unit. It is
                        // passed through SI and rewritten in the unit the parameter stores.
                        double SIval = currentselunit.ConvertToSI(outval);
                        outval = oldUnitValue.ConvertSIToThis(SIval);
                        iGridControlCell.Cell.Value = VALVARIAUtility.GetFormatDisplayValue(outval, VALVARIAUtility.GetPropertyValueFormat(datatagref.PropertyInstance.Property));
                        return true;
                    }

                    return false;
                }
            }

            // Set only on the path below where the temperature unit is fixed to C, and it selects
            // the padded number format.
            bool isLowHighCurve = false;
            // For LowHighCurve & Pourcloud the property parameter is NULL and VALVARIADataTag will have only one UnitTable which is Continuous
            if (propertyParameter == null && datatagref.UnitTable != null && datatagref.DataType == VALVARIADataColumnType.Continuous)
            {
                isLowHighCurve = true;
                // Low/high and pour/cloud values have no property parameter, so their stored unit
                // is always Temperature in C.
                oldUnitValue = datatagref.UnitTable.FindDimension("Temperature").FindValue("C");
            }
            else
            {
                oldUnitValue = PropertyUnits.FirstOrDefault(u => u.Name.Equals(propertyParameter.UnitValue));
            }

            bool haschanged = false;
            // The cell is left untouched when the stored and selected unit names already match.
            if (!oldUnitValue.Name.Equals(currentselunit.Name))
            {
                double outvalue = 0;
                if (iGridControlCell.Cell.Value != null && double.TryParse(iGridControlCell.Cell.Value.ToString(), out outvalue))
                {
                    double value = currentselunit.ConvertToSI(outvalue);
                    outvalue = oldUnitValue.ConvertSIToThis(value);
                    if (isLowHighCurve)
                    {
                        // Builds a width for the format from the digits after the point. For
                        // -12.5, s becomes "12.5", decimalpos is 1, and the format is "%5.4f".
                        string s = outvalue.ToString();
                        if (s.Contains('-') || s.Contains('+'))
                        {
                            s = s.Substring(1);
                        }

                        int decimalpos = 0;
                        if (s.Contains('.'))
                        {
                            decimalpos = s.Length - s.IndexOf('.') - 1;
                        }

                        string format = "%" + (decimalpos + 4).ToString() + ".4f";
                        iGridControlCell.Cell.Value = VALVARIAUtility.GetFormatDisplayValue(outvalue, format);
                    }
                    else
                    {
                        // Values outside low/high curves are stored as a raw double with no
                        // display formatting.
                        iGridControlCell.Cell.Value = outvalue;
                    }

                    haschanged = true;
                }
                else
                {
                    // Reached when the cell is empty or not numeric, so the caller sees no change.
                    haschanged = false;
                }
            }

            return haschanged;
        }
    }
}
