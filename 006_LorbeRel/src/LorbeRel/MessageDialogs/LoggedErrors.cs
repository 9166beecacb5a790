/*
 * Holds a logged error entry, with its time, user name and message, and a set of fixed information
 * texts. Those texts confirm saved template categories, report a duplicate category name, or ask
 * the user to save an open patient record elsewhere so the operation can finish.
 */
using System;

namespace TordeNia.Widget.MessageDialogs
{
    public class LoggerError
    {
        public DateTime OccuredAt { get; set; }
        public string UserName { get; set; }
        public string ErrorMessage { get; set; }
    }

    internal class InformationMessages
    {
        public const string INFORMATION = "";

        public const string INFORMATION_CATEGORY_SAVED =
            "Template Category has successfully been saved.";

        public const string INFORMATION_CATEGORIES_SAVED =
               "The Template Category/categories has/have successfully been saved.";

        public const string INFORMATION_DUPLICATE_CATEGORY =
               "A Template Category with that name already exists.";
        /// <summary>
        /// The two literals are joined into one message at compile time.
        /// </summary>
        public const string INFORMATION_REQUEST_SAVE_RECORD =
               "This patient's record is currently open in SystmOne application and cannot be updated automatically. " +
               "Please save this record in SystmOne application to complete the operation.";

    }
}
