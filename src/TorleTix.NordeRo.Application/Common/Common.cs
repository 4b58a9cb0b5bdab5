// Declares the namespace that the Revit settings handler imports; it holds no types yet.
namespace TorleTix.NordeRo.Application.Common;
