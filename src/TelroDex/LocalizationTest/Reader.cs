/*
 * Parses the selected CSV file into storage. It clears the old lines, reads the header row into
 * the field headers, then reads each data record into a Line. Both passes read the same text with
 * the same comma-delimited configuration, which expects a header record. Any exception during
 * parsing is logged, and storage keeps whatever was added before the failure.
 */
using System;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using CsvConfiguration = CsvHelper.Configuration.Configuration;
using UnityEngine;

namespace TelroDex.LocalizationTest
{
    public static class Reader
    {
        static readonly CsvConfiguration csvConfiguration = new CsvConfiguration
        {
            Delimiter = ",",
            HasHeaderRecord = true,
        };

        public static void ReadFile(Selection selection, LocalizationStorage localizationStorage)
        {
            // Lines are cleared first so repeated reads do not accumulate. Headers are not
            // cleared; they are only replaced when a header parse succeeds.
            localizationStorage.ClearLines();
            SelectedLocalization selected = localizationStorage.GetSelected(selection);
            ParseCsv(selected.file, localizationStorage);
        }

        static void ParseCsv(TextAsset csvAsset, LocalizationStorage localizationStorage)
        {
            string csv = csvAsset.text;
            try
            {
                GetFieldHeaders(csv, localizationStorage);
                GetLines(csv, localizationStorage);
            }
            catch (Exception e)
            {
                Debug.LogError("Exception while parsing:");
                Debug.LogException(e);
            }
        }

        static void GetLines(string csv, LocalizationStorage localizationStorage)
        {
            // Builds one Line per record the callback receives, with one field per column of that
            // record.
            csv.ReadCSV(csvReader =>
            {
                Line line = new Line();
                string value = null;
                // The loop follows each record's own length, so a row with fewer columns produces
                // a shorter Line.
                for (int i = 0; i < csvReader.Context.Record.Length; i++)
                {
                    // If a field cannot be read, value is null.
                    csvReader.SafeTryGetField(i, out value);
                    line.fields.Add(value);
                }
                localizationStorage.AddLine(line);
            }, null, csvConfiguration);
        }

        static void GetFieldHeaders(string csv, LocalizationStorage localizationStorage)
        {
            using (StringReader stringReader = new StringReader(csv))
            using (CsvReader csvReader = new CsvReader(stringReader, csvConfiguration))
            {
                // CsvHelper requires Read to move onto the first row before ReadHeader can store
                // it as the header record.
                csvReader.Read();
                csvReader.ReadHeader();
                localizationStorage.SetFieldHeaders(csvReader.Context.HeaderRecord);
            }
        }
    }
}
