/*
 * Defines the exception raised for conversion failures. It carries a string code taken from its
 * constants, plus optional parameters for the message. The codes name kinds of failure such as
 * general IO, a non-empty folder, unreadable or unwritable files, missing files, compile errors
 * and user cancellation.
 */
using System;

namespace ppt2swf.utils
{
	public class ConversionException : Exception
	{
		public const string GEN_IO = "GeneralIO";
		public const string FOLDER_NOT_EMPTY = "FolderNotEmpty";
		public const string ACCESS_OUTDIR = "CantAccessOutDir";
		public const string ACCESS_WRITEFILE = "CantWriteToFile";
		public const string ACCESS_READFILE = "CantReadToFile";
		public const string MISSING_FILE = "MissingFile";
		public const string COMPILE_ERROR = "CompileError";
		public const string USER_CANCELLED = "UserCancelled";
		public const string LANG_FILE_DNE = "LangFileDNE";


		/// <summary>
		/// Error code, with a value from this Exception subclass constants.
		/// </summary>
		private string code;
		/// <summary>
		/// Parameters that will be filled in the message of the exception
		/// </summary>
		private string[] arrParams = new string[0];

		/// <summary>
		/// Gets or sets the parameters of this error message.
		/// </summary>
		/// <value>The error message parameters.</value>
		public string[] Params
		{
			get { return arrParams; }
			set { arrParams = value; }
		}




		/// <summary>
		/// Gets or sets error code from this subclass' constants.
		/// </summary>
		/// <value>The error code.</value>
		public string Code
		{
			get { return code; }
			set { code = value; }
		}

		/// <summary>
		/// With this constructor, Params stays empty.
		/// </summary>
		public ConversionException(string code) : base()
		{
			Code = code;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConversionException"/> class.
		/// </summary>
		public ConversionException(string code, string[] aParams) : base()
		{
			Code = code;
			Params = aParams;
		}
	}
}
