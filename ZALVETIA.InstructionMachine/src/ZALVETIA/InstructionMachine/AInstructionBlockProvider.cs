/*
 * Turns the CSV files a subclass configures into InstructionBlockSource objects, registers them
 * with InstructionBlockSourceRegistry on enable and removes them on disable. Subclasses supply the
 * file configurations and a parser that turns one file into InstructionLine rows. This base class
 * groups those rows into blocks through InstructionBlockExtractor. Each file's Id is looked up in
 * a static cache shared by every provider, so a file is parsed only on the first request for that
 * Id. Later providers asking for the same Id reuse that result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine {
    /// <summary>
    /// InstructionProvider which parses csv files and holds a list of InstructionBlockSources.  
    /// </summary>
    public abstract class AInstructionBlockProvider : InitializationBehaviour {
        /// <summary>
        /// Keyed by CsvFileConfiguration.Id and shared across all provider instances and
        /// subclasses. The code here only adds entries, so a later provider with a matching Id gets
        /// the first parse, even if its own parser would read the file differently.
        /// </summary>
        protected static readonly Dictionary<string, InstructionBlockSource> InstructionBlockSourcesCache =
           new Dictionary<string, InstructionBlockSource>();

        #region Nested
        [Serializable]
        public class CsvFileConfiguration {
            private const string PrefixTooltip = "Optional. Can be used to support different csv files with the same name.\n" +
                                                 "InstructionBlocks get cached by {Prefix}_{csv.Name} or {csv.Name} respectively.";

            [SerializeField] private TextAsset csv;

            [SerializeField, Tooltip(PrefixTooltip)] private string prefix;

            /// <summary>
            /// Computed on first read and kept, so later changes to prefix or csv do not change the
            /// Id.
            /// </summary>
            private string _id;

            public TextAsset Csv {
                get { return csv; }
            }

            public string Prefix {
                get { return prefix; }
            }

            public string Id {
                get {
                    if (_id == null) {
                        // Requires csv to be assigned. For example, prefix "de" with asset "Intro"
                        // gives "de_Intro", while a null or whitespace prefix gives "Intro".
                        _id = string.IsNullOrWhiteSpace(prefix) ? csv.name : prefix + "_" + csv.name;
                    }
                    return _id;
                }
            }
        }
        #endregion

        protected abstract IEnumerable<CsvFileConfiguration> Sources { get; }

        protected override IEnumerable AwakeEx() {
            yield return base.AwakeEx();
            ParseInstructionsFromFiles(instructionBlockSources);
        }

        protected override void OnEnableEx() {
            base.OnEnableEx();
            foreach (var instructionBlockSource in instructionBlockSources) {
                InstructionBlockSourceRegistry.Add(instructionBlockSource);
            }
        }

        protected override void OnDisableEx() {
            base.OnDisableEx();
            foreach (var instructionBlockSource in instructionBlockSources) {
                InstructionBlockSourceRegistry.Remove(instructionBlockSource);
            }
        }

        protected abstract List<InstructionLine> ParseSourceFile(CsvFileConfiguration csvFileConfiguration);

        private readonly List<InstructionBlockSource> instructionBlockSources = new List<InstructionBlockSource>();

        /// <summary>
        /// Clearing first stops a repeated call from adding duplicates. Results follow the order of
        /// Sources, and two configurations with the same Id add the same cached object twice.
        /// </summary>
        private void ParseInstructionsFromFiles(List<InstructionBlockSource> results) {
            results.Clear();
            foreach (CsvFileConfiguration csvFileConfiguration in Sources) {
                string sourceId = csvFileConfiguration.Id;
                InstructionBlockSource cached;
                if (!InstructionBlockSourcesCache.TryGetValue(sourceId, out cached)) {
                    var instructionBlockLines = ParseSourceFile(csvFileConfiguration);
                    var blocks = InstructionBlockExtractor.ExtractInstructionBlocks(sourceId, instructionBlockLines);
                    cached = new InstructionBlockSource(sourceId, blocks);
                    InstructionBlockSourcesCache.Add(sourceId, cached);
                }
                results.Add(cached);
            }
        }
    }
}
