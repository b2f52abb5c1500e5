namespace weldeMex.drasaVoViewer
{
    public delegate void DocumentEvent(object sender, DocumentEventArgs e);
}
