/*
 * Error code, message and optional note; it does not derive from ResponseBase.
 */
namespace RALRIRO.Licensing.Stdlib
{
    public sealed class ErrorResponse
    {
        public ErrorResponse() { }

        /// <summary>
        /// Forwards to the three-argument constructor with a null Note.
        /// </summary>
        public ErrorResponse(int code, string message) : this(code, message, null) { }

        public ErrorResponse(int code, string message, string note)
        {
            Code = code;
            Message = message;
            Note = note;
        }

        public int Code { get; set; }

        public string Message { get; set; }

        public string Note { get; set; }

        /// <summary>
        /// A period joins Message and Note, so code 404 with message Missing and no note prints as
        /// (404,Missing.).
        /// </summary>
        public override string ToString()
        {
            return $"({Code},{Message}.{Note})";
        }
    }
}
