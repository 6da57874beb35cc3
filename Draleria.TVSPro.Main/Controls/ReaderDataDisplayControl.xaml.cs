/*
 * Fills a WPF flow-document table with one row per reader mapping, taking the styles, the title
 * element and the row group from the control's XAML. SetData appends the caption and builds each
 * row's five cells from a mapping's fields. If anything fails, it reports the error in a message
 * box. keyCodeCaption turns a pair of key codes into a short localized label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Draleria.TVSPro.Main.Controls
{
	/// <summary>
	/// Interaction logic for ReaderDataDisplayControl.xaml
	/// </summary>
	public partial class ReaderDataDisplayControl : UserControl
	{
		//************************************************************
		/// <summary>
		/// ctor
		/// </summary>
		//************************************************************
		public ReaderDataDisplayControl()
		{
			InitializeComponent();
		}

		//************************************************************
		/// <summary>
		/// Set the data in the table.
		/// Add rows and columns according to the mappings and the components
		/// </summary>
		//************************************************************
		public void SetData(Draleria.TVSPro.Pmgti.Rfid.Reader reader, string caption)
		{
			try
			{

				// FindResource throws if a style key is missing, and the catch below then shows an
				// error dialog instead of the table.
				var evenRowStyle = (Style)this.FindResource("EvenRow");
				var oddRowStyle = (Style)this.FindResource("OddRow");
				var regularCellStyle = (Style)this.FindResource("RegularCell");
				var regularCellContentStyleRight = (Style)this.FindResource("RegularCellContentRight");
				var regularCellContentStyle = (Style)this.FindResource("RegularCellContent");

				// Adds to the existing content without clearing it, so a second SetData call adds
				// another caption and more rows.
				title.Inlines.Add(caption);
				int index = 0;

				foreach (var mapping in reader.Mappings)
				{
					// Null mappings and mappings with serial number 0 are skipped before index is
					// incremented, so the numbering counts only the rows that are shown.
					if (mapping == null) continue;
					if (mapping.SerialNo == 0) continue;

					index++;
					// index starts at 1, so rows 1, 3, 5 get the odd style and rows 2, 4 get the
					// even style.
					var row = new TableRow()
					{
						Style = (index % 2 == 0 ? evenRowStyle : oddRowStyle)
					};

					var cellIndex = new TableCell()
					{
						Style = regularCellStyle,
						Blocks =
					{
						new Paragraph()
						{
							Style = regularCellContentStyleRight,
							Inlines = {index.ToString()}
						}
					}

					};

					var cellSerialNo = new TableCell()
					{
						Style = regularCellStyle,
						Blocks =
					{
						new Paragraph()
						{
							Style = regularCellContentStyleRight,
							Inlines = {mapping.SerialNo.ToString()}
						}
					}

					};

					var cellLostIndex = new TableCell()
					{
						Style = regularCellStyle,
						Blocks =
					{
						new Paragraph()
						{
							Style = regularCellContentStyleRight,
							Inlines = {mapping.LostIndex.ToString()}
						}
					}

					};

					var cellRelais1 = new TableCell()
					{
						Style = regularCellStyle,
						Blocks =
					{
						new Paragraph()
						{
							// Relay flags show "X" when set and stay blank otherwise. Unlike the
							// numeric columns, they are not right-aligned.
							Style = regularCellContentStyle,
							Inlines = {mapping.RelaisA? "X" : ""}
						}
					}

					};

					var cellRelais2 = new TableCell()
					{
						Style = regularCellStyle,
						Blocks =
					{
						new Paragraph()
						{
							Style = regularCellContentStyle,
							Inlines = {mapping.RelaisB? "X" : ""}
						}
					}

					};

					// The order in which cells are added sets the column order: number, serial,
					// lost index, relay A, relay B.
					row.Cells.Add(cellIndex);
					row.Cells.Add(cellSerialNo);
					row.Cells.Add(cellLostIndex);
					row.Cells.Add(cellRelais1);
					row.Cells.Add(cellRelais2);


					rowGroup.Rows.Add(row);
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show(Draleria.TVSPro.Main.Resources.I18n.ErrorDisplayingReceiverData + exc, Draleria.TVSPro.Main.Resources.I18n.ErrorDisplayingReceiverDataTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private string keyCodeCaption(byte keyCodeA, byte keyCodeB)
		{
			// A code of 0 means no key. Two zeros give "-", a single nonzero code gets the one-key
			// format (for example (0,5) formats 5), and two nonzero codes get the two-key format.
			if (keyCodeA == 0 && keyCodeB == 0)
			{
				return "-";
			}
			else if (keyCodeA == 0)
			{
				return string.Format(Draleria.TVSPro.Main.Resources.I18n.KeyAbbreviation, keyCodeB);
			}
			else if (keyCodeB == 0)
			{
				return string.Format(Draleria.TVSPro.Main.Resources.I18n.KeyAbbreviation, keyCodeA);
			}
			return string.Format(Draleria.TVSPro.Main.Resources.I18n.KeyAbbreviationTwoKeys, keyCodeA, keyCodeB);
		}
	}
}
