namespace QuaraNo.IO.Excel;

/* Exporting a xlsx file to a public memory stream. NPOI seems to always close the stream and theresfore 
  we non that option in the MemoryStream object.
*/


public class NpoiMemoryStream : System.IO.MemoryStream
{
    public NpoiMemoryStream()
    {
        AllowClose = true;
    }
    public NpoiMemoryStream(bool allowClose)
    {
        AllowClose = allowClose;
    }


    /// <summary>
    /// Whether to allow actual close.
    /// </summary>
    public bool AllowClose { get; set; }

    /// <summary>
    /// Overridden to conditionally perform actual close.
    /// </summary>
    public override void Close()
    {
        // With AllowClose false, Close is ignored, so the buffer stays readable after a writer
        // closes the stream. Set it to true before the final Close.
        if (AllowClose)
        {
            base.Close();
        }
    }
}
