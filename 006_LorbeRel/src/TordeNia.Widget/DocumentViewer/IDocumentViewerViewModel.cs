/*
 * View model for an image document: it has an Initialized task, a file path, a waiting flag, a
 * read-only zoom value and a preview-only mode.
 */
using TordeNia.Widget.Common.ViewModels;
using System.ComponentModel;
using System.Threading.Tasks;

namespace TordeNia.Widget.DocumentViewer
{
	public interface IDocumentViewerViewModel : IViewModel, INotifyPropertyChanged
	{
		Task Initialized { get; }

		string ImageFilePath { get; set; }
		bool IsWaiting { get; set; }
		double ZoomValue { get; }
		bool IsPreviewOnly { get; }
	}
}
