namespace TordeNia.Widget
{
    public class Constants
    {
        public const int WIDGET_DEFAULT_OFFSET_X = 40;
        public const int WIDGET_DEFAULT_OFFSET_Y = 120;

        public const int SplashScreenDisplayIntervalInMilliseconds = 1000;
        public const double SplashScreenProgressHiddenTimeInSeconds = 3;
    }
}
