// Stand-in for Rotativa.MVC's PartialViewAsPdf (the package is not served): renders the named
// partial view with the model for the calling controller, turns the HTML into PDF with Debian's
// wkhtmltopdf, saves the bytes to SaveOnServerPath and returns them as application/pdf.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web.Mvc;

namespace Rotativa.MVC
{
    public class PartialViewAsPdf : ActionResult
    {
        public PartialViewAsPdf()
        {
        }

        public PartialViewAsPdf(string viewName, object model)
        {
            ViewName = viewName;
            Model = model;
        }

        /// <summary>
        /// This stub has only these four settings; Rotativa's page size, orientation, margins and
        /// custom switches are absent.
        /// </summary>
        public string ViewName { get; set; }
        public object Model { get; set; }
        public string FileName { get; set; }
        public string SaveOnServerPath { get; set; }

        public override void ExecuteResult(ControllerContext context)
        {
            byte[] pdf = ConvertToPdf(RenderView(context));
            if (!string.IsNullOrEmpty(SaveOnServerPath))
            {
                File.WriteAllBytes(SaveOnServerPath, pdf);
            }
            var response = context.HttpContext.Response;
            response.ContentType = "application/pdf";
            if (!string.IsNullOrEmpty(FileName))
            {
                response.AddHeader("Content-Disposition", "attachment; filename=\"" + Path.GetFileName(FileName) + "\"");
            }
            response.OutputStream.Write(pdf, 0, pdf.Length);
        }

        private string RenderView(ControllerContext context)
        {
            // An empty ViewName is looked up as is here, whereas Rotativa falls back to the
            // current action's name.
            var viewResult = ViewEngines.Engines.FindPartialView(context, ViewName);
            if (viewResult.View == null)
            {
                throw new InvalidOperationException("Partial view '" + ViewName + "' was not found.");
            }
            context.Controller.ViewData.Model = Model;
            using (var writer = new StringWriter())
            {
                var viewContext = new ViewContext(context, viewResult.View, context.Controller.ViewData, context.Controller.TempData, writer);
                viewResult.View.Render(viewContext, writer);
                viewResult.ViewEngine.ReleaseView(context, viewResult.View);
                return writer.ToString();
            }
        }

        private static byte[] ConvertToPdf(string html)
        {
            // wkhtmltopdf is taken from the PATH, not from the Rotativa folder that Rotativa uses
            // by default.
            var startInfo = new ProcessStartInfo("wkhtmltopdf", "-q --encoding utf-8 - -")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            startInfo.EnvironmentVariables["QT_QPA_PLATFORM"] = "offscreen";
            using (var process = Process.Start(startInfo))
            using (var pdf = new MemoryStream())
            {
                var errors = process.StandardError.ReadToEndAsync();
                Task input = Task.Run(() =>
                {
                    byte[] bytes = new UTF8Encoding(false).GetBytes(html);
                    process.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
                    process.StandardInput.Close();
                });
                process.StandardOutput.BaseStream.CopyTo(pdf);
                input.Wait();
                process.WaitForExit();
                if (pdf.Length == 0)
                {
                    throw new InvalidOperationException("wkhtmltopdf made no PDF: " + errors.Result);
                }
                return pdf.ToArray();
            }
        }
    }
}
