/*
 * Fills a flow-document table with one row per receiver mapping and puts the caption in the title.
 * Mappings that are null or have serial number 0 are skipped. Each row shows a running index, the
 * serial number, the lost index and four slot captions built from byte pairs. Row and cell styles
 * come from the control's resources. Any exception during the build is shown in an error message
 * box rather than passed to the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Draleria.TVSPro.Pmgti;
using Draleria.TVSPro.Pmgti.IRP;
using Draleria.TVSPro.Main.Resources;
using Draleria.TVSPro.DTO;
using Draleria.TVSPro.Controller;

namespace Draleria.TVSPro.Main.Controls
{
    /// <summary>
    /// Interaction logic for ReceiverDataDisplayControl.xaml
    /// </summary>
    public partial class ReceiverDataDisplayControl : UserControl
    {
        public ReceiverDataDisplayControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Appends to the title inlines and to rowGroup without clearing them, so each call adds
        /// its caption and rows after any already there. FindResource throws when a style key is
        /// missing; that exception, like one from a null receiver, lands in the catch below.
        /// </summary>
        public void SetData(Receiver receiver, string caption)
        {
            try
            {
                var evenRowStyle = (Style)FindResource("EvenRow");
                var oddRowStyle = (Style)FindResource("OddRow");
                var cellStyle = (Style)FindResource("RegularCell");
                var cellContentStyleRight = (Style)FindResource("RegularCellContentRight");
                var cellContentStyle = (Style)FindResource("RegularCellContent");
                title.Inlines.Add(caption);

                int rowIndex = 0;
                foreach (ReceiverTransmitter receiverTransmitter in receiver.Mappings)
                {
                    // Skipped entries don't advance rowIndex, so numbering stays contiguous:
                    // mappings with serials 5, 0, 7 get row numbers 1 and 2.
                    if (receiverTransmitter == null || receiverTransmitter.SerialNo == 0) continue;

                    rowIndex++;

                    // rowIndex is incremented before use, so the first row gets the odd style, the
                    // second the even style, and so on.
                    var row = new TableRow
                    {
                        Style = rowIndex % 2 == 0 ? evenRowStyle : oddRowStyle,
                    };
                    var rowIndexCell = new TableCell
                    {
                        Style = cellStyle,
                        Blocks = { new Paragraph 
						{
							Style = cellContentStyleRight, 
							Inlines = { rowIndex.ToString() }
						}}
                    };
                    var serialNoCell = new TableCell
                    {
                        Style = cellStyle,
                        Blocks = { new Paragraph 
						{
							Style = cellContentStyleRight, 
							Inlines = { receiverTransmitter.SerialNo.ToString() }
						}}
                    };
                    var lostIndexCell = new TableCell
                    {
                        Style = cellStyle,
                        Blocks = { new Paragraph 
						{
							Style = cellContentStyleRight, 
							Inlines = { receiverTransmitter.LostIndex.ToString() }
						}}
                    };
                    // Read once per row; the four slots A to D each take their own Tcode1/Tcode2
                    // byte pair from this struct.
                    var data = receiverTransmitter.DataAsStruct;
                    var slotACell = new TableCell
                    {
                        Style = cellStyle,
                        Blocks = { new Paragraph 
						{
							Style = cellContentStyle, 
							Inlines = { keyCodeCaption(data.Tcode1A, data.Tcode2A) }
						}}
                    };
                    var slotBCell = new TableCell
                    {
                        Style = cellStyle,
                        Blocks = { new Paragraph 
						{
							Style = cellContentStyle, 
							Inlines = { keyCodeCaption(data.Tcode1B, data.Tcode2B) }
						}}
                    };
                    var slotCCell = new TableCell
                    {
                        Style = cellStyle,
                        Blocks = { new Paragraph 
						{
							Style = cellContentStyle, 
							Inlines = { keyCodeCaption(data.Tcode1C, data.Tcode2C) }
						}}
                    };
                    var slotDCell = new TableCell
                    {
                        Style = cellStyle,
                        Blocks = { new Paragraph 
						{
							Style = cellContentStyle, 
							Inlines = { keyCodeCaption(data.Tcode1D, data.Tcode2D) }
						}}
                    };
                    // The order of these Add calls fixes the left-to-right order of the seven
                    // cells in the row.
                    row.Cells.Add(rowIndexCell);
                    row.Cells.Add(serialNoCell);
                    row.Cells.Add(lostIndexCell);
                    row.Cells.Add(slotACell);
                    row.Cells.Add(slotBCell);
                    row.Cells.Add(slotCCell);
                    row.Cells.Add(slotDCell);

                    rowGroup.Rows.Add(row);
                }
            }
            catch (Exception ex)
            {
                // Concatenating ex appends its ToString() text, including the stack trace, to the
                // localized message.
                MessageBox.Show(I18n.ErrorDisplayingReceiverData + ex, I18n.ErrorDisplayingReceiverDataTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Turns a pair of key bytes into a caption, where 0 means no key: (0,0) gives "-", (5,0)
        /// and (0,5) both give the single-key format filled with 5, and (5,7) gives the two-key
        /// format filled with 5 and 7.
        /// </summary>
        private string keyCodeCaption(byte a, byte b)
        {
            if (a == 0 && b == 0)
            {
                return "-";
            }
            if (b == 0)
            {
                return string.Format(I18n.KeyAbbreviation, a);
            }
            if (a == 0)
            {
                return string.Format(I18n.KeyAbbreviation, b);
            }
            return string.Format(I18n.KeyAbbreviationTwoKeys, a, b);
        }
    }
}
