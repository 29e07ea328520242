using KBpPagveBD;
using Xunit;

public class KBpPagveTests
{
    [Fact]
    public void Dispose_sin_Set_Appserver_no_hace_nada()
    {
        new KBpPagve().Dispose();
    }
}
