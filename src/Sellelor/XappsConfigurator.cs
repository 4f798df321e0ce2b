using System;
using System.Collections.Generic;
using System.IO;
using Sellelor.Interfaces;

namespace Sellelor
{
    /// <summary>
    /// Inserts a FrequencyConversion element before each closing anyType tag that lacks one.
    /// </summary>
    public class XappsConfigurator : IXappsConfigurator
    {
        private readonly string path;
        
        /// <summary>
        /// The constant ends with the closing anyType tag because it replaces that whole line; its
        /// indentation matches the existing file layout.
        /// </summary>
        private const string freqConversion = "      <FrequencyConversion>\r\n        <AssemblyRef>Keysight.IINA.mmWave.ClientProxy.CiuProxy,Keysight.IINA.CIUClientProxy</AssemblyRef>\r\n      </FrequencyConversion>\r\n    </anyType>";

        public XappsConfigurator(string path)
        {
            this.path = path;
        }
        
        public void Config()
        {
            var existingLines = File.ReadAllLines(path);
            
            var outputLines = new string[existingLines.Length];
            for (var i = 0; i < existingLines.Length; i++)
            {
                if (existingLines[i].Contains("</anyType>"))
                {
                    // The whole closing line is replaced, so any other text on that line is
                    // dropped.
                    outputLines[i] = TryWriteFrequencyConversion(existingLines, i);
                }
                else
                {
                    outputLines[i] = existingLines[i];
                }
            }
            
            File.WriteAllLines(path, outputLines);
        }

        // This logic will search backwards for the start of the XML tag (<anyType)
        // while searching for a FrequencyConversion tag in between.
        // If we discover a frequency conversion before the xml tag, we don't want to add it.
        private static string TryWriteFrequencyConversion(IReadOnlyList<string> lines, int i)
        {
            string output = freqConversion;
            for (var backwardsIndex = i - 1; backwardsIndex >= 0; backwardsIndex--)
            {
                if (lines[backwardsIndex].Contains("<anyType"))
                {
                    break;
                }
                if (lines[backwardsIndex].Contains("<FrequencyConversion>"))
                {
                    // When an entry already exists, the line becomes a bare closing tag, losing
                    // its original indentation; running Config again adds no duplicate.
                    output = "</anyType>";
                    break;
                }
            }
            return output;
        }
    }
}
