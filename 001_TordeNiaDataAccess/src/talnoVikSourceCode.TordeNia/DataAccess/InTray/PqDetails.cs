/*
 * Holds PQ response details deserialized from JSON and derives display-ready answers from them.
 * FormattedAnswers groups the raw Answers by question text, keeping first-seen order, and builds
 * one pair per group, with special handling for child-choice and dosage types. The whole loop sits
 * inside one try block, so any exception stops formatting and returns only the pairs built up to
 * that point. AdvAnswers and the reader fields are plain data with no logic of their own.
 */
using TordeNia.DataAccess.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TordeNia.DataAccess.InTray
{
    public class PqDetails
    {
        [JsonProperty("respondedAt")]
        public DateTime? RespodedAt { get; set; }

        [JsonProperty("clinicalRecordStatus")]
        public string FilingStatus { get; set; }

        [JsonProperty("batch")]
        public bool Batch { get; set; }

        [JsonProperty("score")]
        public string Score { get; set; }

        [JsonProperty("answers")]
        public QuestionAnswerPair[] Answers { get; set; }

        [JsonProperty("advAnswers")]
        public BatchAnswer[][] AdvAnswers { get; set; }

        /// <summary>
        /// Rebuilt on every read, and the pairs it returns carry no Type.
        /// </summary>
        public QuestionAnswerPair[] FormattedAnswers
        {
            get
            {
                var answers = new List<QuestionAnswerPair>();
                try
                {
                    var questionAnswerPairs = this.Answers;

                    // A null Answers makes GroupBy throw, so the result is then an empty array.
                    var groupedPairs = questionAnswerPairs.GroupBy(p => p.Question).ToList();
                    foreach (var questionAnswerPair in groupedPairs)
                    {
                        // Joins a group's answers with no separator, e.g. 'ab' and 'cd' give
                        // 'abcd'; only the dosage branch uses this value.
                        var displayAnswer = $"{string.Join(string.Empty, questionAnswerPair.Select(selectedItem => selectedItem.Answer))}";
                        // The first pair's Type decides the branch; a null Type throws and ends
                        // all formatting.
                        var questionType = questionAnswerPair.First().Type.ToLower();
                        if (questionType.Contains("choose_child_to_book_for"))
                        {
                            // Only the first answer is split on '{' and ','; e.g. '{A,5' gives 'A:
                            // 5'.
                            var childNameParts = questionAnswerPair.Select(selectedItem => selectedItem.Answer).FirstOrDefault().Split(new[] { "{", "," }, StringSplitOptions.RemoveEmptyEntries);
                            answers.Add(
                            new QuestionAnswerPair
                            {
                                Answer = string.Join(Environment.NewLine, string.Join(": ", childNameParts)),
                                Question = questionAnswerPair.First().Question
                            });
                        }
                        else if (questionType.Contains("dosage_question_"))
                        {
                            // Invalid JSON here throws and drops this group and every later group.
                            var items = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PqDosageQuestion>>(displayAnswer);
                            var dosageQuestion = string.Join(", ", items.Select(s => $"Medication: {s.Medication}, {s.Dosage}"));
                            answers.Add(new QuestionAnswerPair { Answer = dosageQuestion, Question = questionAnswerPair.First().Question });
                        }
                        else
                        {
                            answers.Add(new QuestionAnswerPair { Answer = string.Join(Environment.NewLine, questionAnswerPair.Select(selectedItem => selectedItem.Answer)), Question = questionAnswerPair.First().Question });
                        }
                    }
                }
                catch (Exception)
                {
                    // ignored
                }

                return answers.ToArray();
            }
        }

        [JsonProperty("ReadById")]
        public int? ReadById { get; set; }

        [JsonProperty("ReadByName")]
        public string ReadByName { get; set; }

        [JsonProperty("ReadTime")]
        public DateTime? ReadTime { get; set; }
    }
}
