/*
 * Converts an XML export into another XML format with an XSLT stylesheet, then checks a written
 * file against an XSD schema. The constructor only accepts input that passes CanCreateTransformer:
 * both settings filled in, target name not blank, and source XML that parses and has a child
 * element in one specific namespace. Transform feeds the two settings and the current UTC time to
 * the stylesheet and writes the result to the target file. Validate and its event callback share
 * one message list, which Validate clears first and returns at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Xsl;

namespace Tordeto.Finance.iRekeningen.Export.FoxBoek
{
    public class Transformer
    {
        private readonly Settings settings;
        private readonly string sourceXml;
        private readonly string targetFileName;
        public Transformer(Settings settings, string sourceXml, string targetFileName)
        {
            // Invalid input is rejected here, so Transform can rely on non-blank settings and
            // parseable source XML.
            if (!CanCreateTransformer(settings, sourceXml, targetFileName))
                throw new ArgumentException("Input parameters niet correct");
            this.settings = settings;
            this.sourceXml = sourceXml;
            this.targetFileName = targetFileName;
        }

        public static bool CanCreateTransformer(Settings settings, string sourceXml, string targetFileName)
        {
            // The && chain short-circuits, so the parse in IsBBCExportFile only runs once both
            // settings and the trimmed source are non-blank.
            return 
                !string.IsNullOrWhiteSpace(settings.Locatie) &&
                !string.IsNullOrWhiteSpace(settings.Toepassing) &&
                sourceXml.Trim() != "" && IsBBCExportFile(sourceXml) &&
                targetFileName.Trim() != "";
        }

        public static bool IsBBCExportFile(string sourceXml)
        {
            try
            {
                var xml = XElement.Parse(sourceXml);
                // Only direct children of the root are checked, not the root itself or deeper
                // descendants; any parse exception yields false.
                return xml.Elements().Any(x => x.Name.Namespace == "http://www.cipal.be/1.0/uitgaandefactuur");
            }
            catch
            {
                return false;
            }
        }
        public void Transform()
        {
            var args = new XsltArgumentList();
            args.AddParam("toepassing", "", settings.Toepassing);
            args.AddParam("tijdstip", "", DateTime.Now.ToUniversalTime());
            args.AddParam("locatie", "", settings.Locatie);

            var xslt = new XslCompiledTransform();
            // The stylesheet is read and compiled from disk on every call.
            xslt.Load(Path.Combine(AppContext.BaseDirectory, "ExportResources", "BBC_To_FoxBoek.xslt"));

            // StreamWriter(path) overwrites an existing target file rather than appending.
            using var writer = new StreamWriter(targetFileName);
            using var reader = XmlReader.Create(new StringReader(sourceXml));
            xslt.Transform(reader, args, writer);
        }

        /// <summary>
        /// The ogm group captures a reference written as +++ddd/dddd/ddddd+++, for example
        /// +++123/4567/89012+++.
        /// </summary>
        static readonly Regex regexEmptyName = new Regex(@"Opgepast, naam niet gevonden voor (?<ogm>\+\+\+\d{3}/\d{4}/\d{5}\+\+\+)");

        /// <summary>
        /// This list instance is handed back by Validate, so a later Validate call clears what an
        /// earlier caller still holds.
        /// </summary>
        private readonly List<string> validationErrors = new List<string>();
        public List<string> Validate(string fileName)
        {
            validationErrors.Clear();
            var settings = new XmlReaderSettings
            {
                ValidationType = ValidationType.Schema
            };
            settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
            settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
            // Without this flag, schema warnings would not reach ValidationCallBack at all.
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            settings.ValidationEventHandler += ValidationCallBack;
            settings.Schemas.Add("http://schaubroeck.be/boekhouding/facturatie/vordering_import/0100", Path.Combine(AppContext.BaseDirectory, "ExportResources", "vordering_import_0100.xsd"));

            using var reader = XmlReader.Create(fileName, settings);
            // Reading to the end drives validation; with a handler attached, problems go to the
            // callback instead of throwing.
            while (reader.Read()) { }
            // The summary line is always first: it is the only entry when nothing was reported,
            // otherwise it is inserted before the errors.
            if (!validationErrors.Any())
                validationErrors.Add("Export geslaagd, geen validatie fouten.");
            else
                validationErrors.Insert(0, "Export geslaagd, fout(en) bij validatie van de export.");
            return validationErrors;
        }

        private void ValidationCallBack(object sender, ValidationEventArgs args)
        {
            if (args.Severity == XmlSeverityType.Warning)
                validationErrors.Add("Warning: Matching schema not found.  No validation occurred." + args.Message);
            else
            if (args.Message.Contains("Opgepast, naam niet gevonden voor"))
            {
                // When the message holds the phrase but no reference in the expected shape, the
                // match fails and the group value is an empty string.
                var match = regexEmptyName.Match(args.Message);
                validationErrors.Add($"Export bevat factuur met lege naam, vul zelf de naam in voor {match.Groups["ogm"].Value}");
            }
            else
                validationErrors.Add("Validation error: " + args.Message);
        }
    }
}
