/*
 * Checks that three help-menu handlers and two about-dialog buttons each start the browser with
 * their own address. The addresses are compared sorted, so the order in which the launched script
 * writes them does not matter.
 */
using System;
using System.Linq;
using Xunit;
using esofokles.GUI;

namespace esofokles.Tests
{
  public class LinksTests : GuiTest
  {
    [Fact]
    public void HelpMenuAndAboutButtonsStartTheBrowserWithTheirAddresses()
    {
      Func<int, string[]> opened = Browser();
      MainWindow mw = LoginPage("");
      Call(mw, "on_esofokles_online_activate");
      Call(mw, "on_melrozo_online_activate");
      Call(mw, "on_support_activate");
      AboutDialog about = new AboutDialog(null);
      Call(about, "on_WebpageBtn_clicked");
      Call(about, "on_MelroZoBtn_clicked");
      string[] expected = { "http://www.gradebook.example/", "http://www.vendor.example/", "http://www.support.vendor.example/gradebook/",
                            "http://www.product.example/", "http://www.maker.example/" };
      Assert.Equal(expected.OrderBy(a => a), opened(5).OrderBy(a => a));
    }
  }
}
