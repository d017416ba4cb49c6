/*
 * Reads Excel-exported CSV files and numbers rows from a configurable start. It carries the last
 * named block down onto rows whose Block cell is blank. It drops rows that have neither an
 * instruction nor parameters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.InstructionMachine;
using System.Linq;
using ZALVETIA.Essentials;
using CsvHelper;

namespace ZALVETIA.InstructionMachine.Excel {
    /// <summary>
    /// InstructionProvider which parses csv files exported from Excel.  
    /// </summary>
    public class ExcelInstructionBlockProvider : AInstructionBlockProvider {
        #region Nested
        [Serializable]
        public class CsvFileConfiguration_Excel : CsvFileConfiguration {
            public int FirstLine {
                get { return firstLine; }
            }
            /// <summary>
            /// The number given to the first row delivered by the reader, so numbers can line up
            /// with the spreadsheet's own row numbers.
            /// </summary>
            [SerializeField]
            private int firstLine = 1;
        }
        #endregion
        protected override IEnumerable<CsvFileConfiguration> Sources {
            get { return sources; }
        }

        [SerializeField]
        private List<CsvFileConfiguration_Excel> sources;

        protected override List<InstructionLine> ParseSourceFile(CsvFileConfiguration csvFileConfiguration) {
            List<InstructionLine> instructionLines = new List<InstructionLine>();
            // Expects the Excel subtype, which is what this class's Sources list holds.
            var line = (csvFileConfiguration as CsvFileConfiguration_Excel).FirstLine;
            // Carries the most recent non-empty Block value forward, so the constructor can fill
            // blank Block cells with it.
            string previousBlock = "";
            csvFileConfiguration.Csv.ReadCSV(reader => {
                // The counter advances before the skip check, so dropped rows still use up a
                // number and later rows keep their positions in the file.
                InstructionLine instructionLine = new InstructionLine(reader, line++, previousBlock);
                if (string.IsNullOrEmpty(instructionLine.instruction) && string.IsNullOrEmpty(instructionLine.parameters)) return;
                // Because the constructor has already filled a blank block from previousBlock,
                // this only changes the value when a row names a new block.
                if (!string.IsNullOrEmpty(instructionLine.block)) previousBlock = instructionLine.block;
                instructionLines.Add(instructionLine);
            });
            return instructionLines;
        }
    }
}
