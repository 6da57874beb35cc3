using System;
using System.Data.Linq;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Draleria.TVSPro.Lib;
using Draleria.TVSPro.Main.Resources;
using Microsoft.Win32;

namespace Draleria.TVSPro.Main.Helper
{
    /// <summary>
    /// Heper methods to be used with reports.
    /// </summary>
    public static class ReportHelper
    {
        /// <summary>
        /// Sets the filter of the save file dialog based on the report
        /// output selection.
        /// </summary>
        /// <param name="d">The SaveFileDialog with the filter to be set</param>
        /// <param name="format">The selected output format</param>
        public static void SetFilter(SaveFileDialog d, ReportOptions.OutputFormat format)
        {
            switch (format)
            {
                case ReportOptions.OutputFormat.XML:
                    d.Filter = I18n.V4XmlFileDialog;
                    break;
                case ReportOptions.OutputFormat.XPS:
                    d.Filter = I18n.V4XpsFileDialog;
                    break;
                case ReportOptions.OutputFormat.Excel:
                    d.Filter = I18n.V2ExcelFileDialog;
                    break;
                // Any format not listed falls back to the PDF filter, matching the PDF fallback
                // used when a report is saved.
                default:
                    d.Filter = I18n.V3PdfFileDialog;
                    break;
            }
        }

        /// <summary>
        /// Saves a report as pdf or xps.
        /// </summary>
        /// <param name="fileName">The file name write to</param>
        /// <param name="format">The reports output format</param>
        /// <param name="reportData">The report data</param>
        /// 
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public static void SaveReportAsPdfOrXps(string fileName, ReportOptions.OutputFormat format, 
            XElement reportData, string xsltTemplateName)
        {
            // The transform writes into this stream, which is then rewound and handed to the
            // report engine as its layout input.
            MemoryStream ms = new MemoryStream();
            using (XmlTextWriter ptw = new XmlTextWriter(ms, System.Text.Encoding.UTF8))
            {
                Assembly assembly = Assembly.GetEntryAssembly();
                // The stylesheet is read from a resource embedded in the entry assembly, so
                // xsltTemplateName must be the full manifest resource name.
                Stream xsltStream = assembly.GetManifestResourceStream(xsltTemplateName);
                XslCompiledTransform xslReportTransform = new XslCompiledTransform();
                xslReportTransform.Load(XmlReader.Create(xsltStream));
                xslReportTransform.Transform(reportData.CreateReader(), ptw);

                Siberix.Report.Report report = new Siberix.Report.Report();
                report.Info.Title = I18n.V4CustomerReportTitle;
                report.Info.Author = "Example Devices GmbH";
                report.Info.Creator = "Teletaster Report Writer";
                report.Info.Copyright = "© 2008 Example Devices GmbH, Germany";

                // The writer leaves the position at the end, so it must be reset before Load reads
                // the stream.
                ms.Position = 0;
                report.Load(ms);
                // Every format other than XPS is published as PDF.
                if (ReportOptions.OutputFormat.XPS == format)
                {
                    report.Publish(fileName, Siberix.Report.FileFormat.XPS);
                }
                else
                {
                    report.Publish(fileName, Siberix.Report.FileFormat.PDF);
                }
            }
        }

        /// <summary>
        /// Saves a report as Excel sheet.
        /// </summary>
        /// <param name="fileName">The file name write to</param>
        /// <param name="reportData">The report data</param>

        public static void SaveReportAsExcel(string fileName, XDocument reportData, string xsltTemplateName)
        {
            XDocument xdoc = new XDocument();
            Assembly assembly = Assembly.GetEntryAssembly();
            Stream xsltStream = assembly.GetManifestResourceStream(xsltTemplateName);
            using (XmlWriter ptw = xdoc.CreateWriter())
            {
                XslCompiledTransform xslReportTransform = new XslCompiledTransform();
                xslReportTransform.Load(XmlReader.Create(xsltStream));
                xslReportTransform.Transform(reportData.CreateReader(), ptw);
            }
            // The transform output is built in memory first and written to the file only after the
            // writer is closed.
            xdoc.Save(fileName);
        }

        /// <summary>
        /// Saves the report as xml and writes the stylesheet file to the report directory
        /// if it does not exist there.
        /// </summary>
        /// <param name="fileName">The report file which directory will be searched for xslt file</param>
        /// <param name="xsltTemplateFile">The name of the xslt file</param>
        /// <param name="xsltTemplateRessourceName">The name of the xslt resource to be extracted</param>
        public static void SaveReportAsXml(string fileName, XDocument reportData, string xsltTemplateFile, string xsltTemplateRessourceName)
        {
            reportData.Save(fileName);
            // The stylesheet is placed next to the XML file so that a relative reference to it
            // from the saved report can resolve.
            String xslFilePath = Path.Combine(Path.GetDirectoryName(fileName), xsltTemplateFile);
            // An existing stylesheet file is never overwritten.
            if (!File.Exists(xslFilePath))
            {
                RessourceHelper.WriteResourceToFile(xsltTemplateRessourceName, xslFilePath);
            }
        }
    }
}
