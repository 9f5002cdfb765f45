namespace Brimeto.Csi.Licensing
{
    class SerialProvider
    {
        public string SerialNumber
        {
            get
            {
                return Licensing.GetSerialNumber();      
            }
        }
    }
}
