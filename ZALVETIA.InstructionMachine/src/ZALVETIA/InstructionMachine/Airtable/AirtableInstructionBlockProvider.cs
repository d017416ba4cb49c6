/*
 * Reads Airtable-exported CSV files from a serialized list and keeps every row the CSV reader
 * yields as an InstructionLine. Rows are numbered in the order they are read.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.InstructionMachine;
using System.Linq;
using ZALVETIA.Essentials;
using CsvHelper;

namespace ZALVETIA.InstructionMachine.Airtable {
    /// <summary>
    /// InstructionProvider which parses csv files exported from Airtable.  
    /// </summary>
    public class AirtableInstructionBlockProvider : AInstructionBlockProvider {

        protected override IEnumerable<CsvFileConfiguration> Sources {
            get { return sources; }
        }

        [SerializeField]
        private List<CsvFileConfiguration> sources;

		#region Protected methods

		protected override List<InstructionLine> ParseSourceFile( CsvFileConfiguration csvFileConfiguration ) {
            List<InstructionLine> instructionBlockLines = new List<InstructionLine>();
			// Post-increment numbers the first row 1 and the next row 2. No row is skipped, so the
			// numbers match the order in which ReadCSV delivers rows.
			int line = 1;
			csvFileConfiguration.Csv.ReadCSV( reader => instructionBlockLines.Add( new InstructionLine( reader, line++ ) ) );
            return instructionBlockLines;
        }

		#endregion
	}
}
