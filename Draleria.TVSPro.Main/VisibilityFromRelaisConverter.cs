using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Relais = Draleria.TVSPro.DTO.ReceiversTransmitters.Relais;

namespace Draleria.TVSPro.Main
{
    /// <summary>
    /// Shows a relay control only when the receiver's function for that relay is Timer. Any
    /// other case hides it.
    /// </summary>
    [ValueConversion(typeof(Relais), typeof(Visibility))]
    public sealed class VisibilityFromRelaisConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Relais relais = Relais.NotSet;
            // Before the binding resolves, the first value is UnsetValue. It then stays NotSet
            // and the control is hidden.
            if (!DependencyProperty.UnsetValue.Equals(values[0]))
            {
                relais = (Relais)values[0];
            }

            // If the second value is not a Receivers object, the control is hidden.
            DTO.Receivers receiver = values[1] as DTO.Receivers;

            bool? result = false;
            if (receiver != null)
            {
                switch (relais)
                {
                    case Relais.A:
                        result = receiver.R1Function.Equals(DTO.Receivers.Function.Timer);
                        break;
                    case Relais.B:
                        result = receiver.R2Function.Equals(DTO.Receivers.Function.Timer);
                        break;
                    case Relais.C:
                        result = receiver.R3Function.Equals(DTO.Receivers.Function.Timer);
                        break;
                    case Relais.D:
                        result = receiver.R4Function.Equals(DTO.Receivers.Function.Timer);
                        break;
                    default:
                        break;
                }
            }

            // Hidden, not Collapsed, so the control keeps its layout space.
            return result == true ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Bindings using this converter must be one-way.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Not supported");
        }
    }
}
