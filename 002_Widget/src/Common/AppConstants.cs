/*
 * Holds shared constant values for the widget: the application name, a diagnostics switch,
 * user-facing error texts, the toolbar window's default scale, offset and sizes, a close-timer
 * interval, and the remote path segments and caption for the questionnaire viewer and patient
 * list.
 */
namespace TordeNia.Widget
{
    public static class AppConstants
    {
        public const int UnobfuscatedCharterLength = 3;

        public const string ApplicationName = "talnoVik";

        /// <summary>
        /// As a const, this value is compiled into each place that reads it, so changing it needs
        /// those callers rebuilt.
        /// </summary>
        public const bool DiagnosticsPageEnabled = true;

        public const string Error = "Error";
        public const string Error_Buddy_Widget_Encountered_Exception = "The toolbar has met a problem.";
        public const string Error_Buddy_Trace_Information = "Trace: ";

        public const double Buddy_Default_Scale_Factor = 1.0;
        public const double Buddy_Window_Offset = 5;
        public const double Buddy_Default_Location_Width = 50;
        public const double Buddy_Default_Top_Width = 100;
        /// <summary>
        /// The interval is in milliseconds, so 500 is half a second.
        /// </summary>
        public const int Buddy_Timer_Close_Tick_Length_ms = 500;
        public const string Buddy_Remote_Url_PqViewer = "questionnaires";
        public const string Buddy_Remote_Url_Patient_List = "/patient-list";
        public const string Buddy_PqViewer_Caption = "Patient questionnaires";
        public const string Buddy_PqViewer_Could_Not_Be_Opened = "The patient questionnaire viewer could not be opened.";
        public const string Buddy_Button_NHS_Service_Directory_Could_Not_Processed = "The page could not be opened in the browser.";
    }
}
