/*
 * View model for the document viewer. It holds the trimmed file path, the rotation angle and the
 * zoom factor that the window binds to. RotateCommand and ZoomInOutCommand add their command
 * parameter to the rotation angle and to the zoom, and the zoom only accepts values from 0.5 to
 * 15. A private routine reads the path's extension: for .dcm it resets the rotation and zoom, and
 * for any other extension it loads the file as a bitmap into ImageSource.
 */
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DocumentViewer;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TordeNia.Widget.ViewModels.DocumentViewer
{
    public class DocumentViewerViewModel : ViewModelBase, IDocumentViewerViewModel
    {
        private string _imageFilePath;
        private ImageSource _imageSource;
        private string _documentSource;
        private bool _isWaiting;
        private bool _isPreviewOnly;
        private string _fileName;
        private double _rotationAngle = 0;
        private double _zoomValue = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filePath"></param>
        public DocumentViewerViewModel(
            string filePath
            ) : base()
        {
            RotateCommand = new RelayCommand(ExecuteRotate);
            ZoomInOutCommand = new RelayCommand(ExecuteZoomInOut);
            // Trim is called on the argument directly, so a null path throws here. ImageFilePath
            // gets the trimmed path, while FileName keeps the untrimmed one.
            ImageFilePath = filePath.Trim();
            FileName = filePath;
            OnPropertyChanged();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filePath"></param>
        public DocumentViewerViewModel(
            string filePath,
            bool isPreviewOnly
            ) : base()
        {
            // The fields are reset here even though their initializers already set them to 0 and
            // 1.
            _rotationAngle = 0;
            _zoomValue = 1;
            RotateCommand = new RelayCommand(ExecuteRotate);
            ZoomInOutCommand = new RelayCommand(ExecuteZoomInOut);
            ImageFilePath = filePath.Trim();
            FileName = filePath;
            // Only this constructor sets IsPreviewOnly, and with the one-argument constructor it
            // stays false.
            IsPreviewOnly = isPreviewOnly;
            OnPropertyChanged();
        }

        public Task Initialized { get; }

        public bool IsWaiting
        {
            get => _isWaiting;
            set
            {
                // Assigning the same value returns early, so no change notification is raised.
                if (_isWaiting == value)
                {
                    return;
                }

                _isWaiting = value;
                OnPropertyChanged(nameof(IsWaiting));
            }
        }

        public string ImageFilePath
        {
            get => _imageFilePath;
            set
            {
                if (_imageFilePath == value) return;

                _imageFilePath = value; 
                OnPropertyChanged(nameof(ImageFilePath)); 

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// IsImage and IsDocument are plain auto-properties, so changing them raises no change
        /// notification.
        /// </summary>
        public bool IsImage { get; set; }

        public bool IsDocument { get; set; }

        public ImageSource ImageSource
        {
            get => _imageSource;
            private set
            {
                SetProperty(ref _imageSource, value, nameof(ImageSource));
            }
        }

        public string DocumentSource
        {
            get => _documentSource;
            private set
            {
                SetProperty(ref _documentSource, value, nameof(DocumentSource));
            }
        }

        public double RotationAngle
        {
            get => _rotationAngle;
            private set
            {
                SetProperty(ref _rotationAngle, value, nameof(RotationAngle));
            }
        }

        public double ZoomValue
        {
            get => _zoomValue;
            set
            {
                // Values outside 0.5 to 15 are ignored without an error: at 14.5 a step of +1
                // would give 15.5, so the zoom stays at 14.5.
                if ((value >= 0.5) && (value <= 15))
                {
                    SetProperty(ref _zoomValue, value, nameof(ZoomValue));
                }
            }
        }

        public bool IsPreviewOnly
        {
            get => _isPreviewOnly;
            set
            {
                SetProperty(ref _isPreviewOnly, value, nameof(IsPreviewOnly));
            }
        }

        public ICommand RotateCommand { get; }

        public ICommand ZoomInOutCommand { get;  }

        public string FileName
        {
            get => _fileName;
            private set
            {
                SetProperty(ref _fileName, value, nameof(FileName));
            }
        }

        private void ExecuteRotate(object obj)
        {
            RotationAngle = RotationAngle + Convert.ToDouble(obj);
        }

        private void UpdateImageSource()
        {
            string fileExt = System.IO.Path.GetExtension(ImageFilePath);

            // The comparison is case-sensitive, so only ".dcm" and ".DCM" match, and an extension
            // such as ".Dcm" goes on to the bitmap path.
            if ((fileExt == ".dcm") || 
                (fileExt == ".DCM"))
            {
                IsImage = false;
                IsDocument = false;
                // The fields are written directly, so no change notification is raised for
                // rotation or zoom.
                _rotationAngle = 0;
                _zoomValue = 1;
                FileName = ImageFilePath;
                return;
            }

            IsImage = true;
            IsDocument = false;

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole image when EndInit runs, so the bitmap does not keep the file
            // open afterwards.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(ImageFilePath, UriKind.RelativeOrAbsolute);
            bitmap.EndInit();
            ImageSource = bitmap;
        }

        private void ExecuteZoomInOut(object obj)
        {
            // The step comes from the command parameter, and it can be negative to zoom out. A
            // result outside the range is ignored by the ZoomValue setter.
            ZoomValue = ZoomValue + Convert.ToDouble(obj);
        }
    }
}
