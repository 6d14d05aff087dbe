using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MELNORA.Owl.AbstractOwl
{
    /// <summary>
    /// Runs the reasoner, Reasoner/HermiT.jar beside the program, on ontologies and reads the
    /// direct parents it gives each class.
    /// </summary>
    public class ReasonerManager
    {
        /// <summary>
        /// Maps each class URI to the URIs of its direct parent classes. The reasoner prints one
        /// "child parent" pair a line; one that fails gives an exception with its message.
        /// </summary>
        public Dictionary<string, List<string>> GetInferredChildToParents(List<string> ontologyList)
        {
            Dictionary<string, List<string>> childToParents = new Dictionary<string, List<string>>();
            foreach (string ontology in ontologyList)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo("java", "-jar \"" + AppDomain.CurrentDomain.BaseDirectory + "Reasoner/HermiT.jar\" \"" + ontology + "\"");
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                using (Process process = Process.Start(startInfo))
                {
                    System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                    {
                        string[] pair = line.Split(' ');
                        if (!childToParents.ContainsKey(pair[0]))
                        {
                            childToParents.Add(pair[0], new List<string>());
                        }
                        childToParents[pair[0]].Add(pair[1]);
                    }
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new Exception("The reasoner failed on '" + ontology + "': " + error.Result);
                    }
                }
            }
            return childToParents;
        }
    }
}
