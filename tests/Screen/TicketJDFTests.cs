/*
 * Builds a RIP ticket from a small JDF written in memory and checks how each of its values lands
 * in the device, RIP, colour management and dot dictionaries. The test reads from `TicketJDF` in a
 * fixed order: the device dictionary first, then the transfer curves and the spot rule written
 * into that dictionary, and then the separate RIP, CMM and dot parameters. The curve file sits in
 * a fresh temp folder, and the JDF names that folder by its path. `Dispose` removes the folder
 * after the test.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;
using Beldevo.Brabetra.JTP.Screen.JDF;
using Beldevo.Workflow.Process.RIP.Ticket;
using Xunit;

namespace Brabetra.Tests.Screen
{
    public class TicketJDFTests : IDisposable
    {
        /// <summary>
        /// A new GUID in "N" form gives each test instance its own folder, so runs never share the
        /// curve file.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "ticket-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        XmlDocument Jdf()
        {
            // The folder is created here rather than in the constructor, so the curve file and the
            // `IntendedCurveSet` path refer to the same place.
            Directory.CreateDirectory(dir);
            // An intended curve that lifts 50% to 60%.
            var curve = string.Join(" ", new[] { 0, 1, 3, 5, 10, 15, 20, 25, 30, 35, 40, 45, 60, 55, 60, 65, 70, 75, 80, 85, 90, 95, 98, 100 });
            // The curve set is named "lift", matching `Name='lift'` in the pool below, and
            // "lift.crv" is written into the folder that `Path` points to.
            File.WriteAllText(Path.Combine(dir, "lift.crv"), "<Curves DirectInput='true'><TransferCurveSet>" +
                "<TransferCurve Separation='Cyan' Curve='" + curve + "'/></TransferCurveSet></Curves>");
            var doc = new XmlDocument();
            // The `TuneCurveSet`, `TransferCurveSet` and `DotGainCurveSet` are left empty, so the
            // transfer asserts see only the intended curve.
            doc.LoadXml(@"<JDF><ResourcePool>
  <Media Dimension='595.2756 841.8898'/>
  <RenderingParams ColorantDepth='1' FZ_ScaleX='100' FZ_ScaleY='50'><RenderingResolution Resolution='20 20'/></RenderingParams>
  <InkZoneCalculationParams Zones='50'/>
  <ColorantControl ProcessColorModel='DeviceCMYK'><ColorantOrder>
    <SeparationSpec SeparationName='Cyan'/><SeparationSpec SeparationName='Black'/></ColorantOrder></ColorantControl>
  <SeparationControlParams FZ_EnableSpotColor='true' FZ_OverprintParams='DisableBlack' FZ_ImageQuality='best' FZ_ShadingQuality='high'/>
  <IccParams UseICC='true' CMYKProfile='Input Profile' CMYKProVal='/icc/coated.icc' RGBProVal='None' MainColorShow='Relative' UseDefaultMethod='true'/>
  <ImageSetterParams MirrorAround='None' Polarity='Negative' Rotate='90'/>
  <ScreeningParams>
    <SpotColorSelector spotSeparation='Default spot'><SpotInfo FZ_OutType='3'/></SpotColorSelector>
    <SpotColorSelector spotSeparation='Gold'><SpotInfo FZ_OutType='1' FZ_ReplaceBy='Yellow' FZ_Magenta='20' FZ_Yellow='100'/></SpotColorSelector>
  </ScreeningParams>
  <TransferCurvePool><IntendedCurveSet Path='" + dir + @"' Name='lift'/><TuneCurveSet/><TransferCurveSet/><DotGainCurveSet/></TransferCurvePool>
</ResourcePool></JDF>");
            return doc;
        }

        [Fact]
        public void BuildsTheRipTicketOfAJob()
        {
            var jdf = Jdf();
            var device = new DeviceDict(TicketJDF.DeviceDict(jdf));
            // The media is given in points, and 595.2756 × 25.4 / 72 ≈ 210 mm and 841.8898 × 25.4
            // / 72 ≈ 297 mm are what the asserts expect.
            var size = (float[])device[RipDictKey.DevicePageSize];
            Assert.Equal(210f, size[0], 1);
            Assert.Equal(297f, size[1], 1);
            // 50 ink zones need at least 25 dpi.
            Assert.Equal(new float[] { 25, 25 }, device.ResXY());
            Assert.Equal(RipColorMode.CMYK, device.ColorMode());
            Assert.Equal(new object[] { RipDictKey.Cyan, RipDictKey.Black }, (object[])device[RipDictKey.DevicePageColorSequence]);

            // This writes into `device.RawDict`, which is why the test reads the result back
            // through `device` next.
            TicketJDF.TransferCommercial(jdf, device.RawDict);
            // The transfer entry is keyed by the separation name in parentheses.
            var cyan = (float[])((IDictionary)device[RipDictKey.DeviceTransfer])["(Cyan)"];
            // All 24 curve points survive, and index 12 holds the lifted 60 from the thirteenth
            // input value.
            Assert.Equal(24, cyan.Length);
            Assert.Equal(60f, cyan[12], 3);
            Assert.Equal(100f, cyan[23]);

            // The Gold spot is one the device lists: its rule replaces it by Yellow in its own CMYK.
            device.SpotOutputControl()["Gold"] = 1;
            // `SpotRule` also edits the device's spot output control: Gold is removed and
            // "(OtherSpotsInJob)" is set to 1.
            var rule = TicketJDF.SpotRule(jdf, device);
            Assert.Equal(1, device.SpotOutputControl()["(OtherSpotsInJob)"]);
            Assert.False(device.SpotOutputControl().Contains("Gold"));
            Assert.Equal("Yellow", rule["Gold"].replaced);
            // `FZ_Magenta='20'` and `FZ_Yellow='100'` become fractions in C, M, Y, K order: 20 /
            // 100 = 0.2 and 100 / 100 = 1. The absent colours are 0.
            Assert.Equal(new[] { 0f, 0.2f, 1f, 0f }, rule["Gold"].cmyk);

            var rip = TicketJDF.GetRipDict(jdf);
            Assert.Equal(true, rip["OverPrintBlack"]);
            // `FZ_ImageQuality='best'` is expected to become 2.
            Assert.Equal(2, rip["ImageQuality"]);
            // Shading quality is matched in its case: "high" keeps the default.
            Assert.Equal(1, rip["ShadingQuality"]);
            // `FZ_ScaleX='100'` and `FZ_ScaleY='50'` are percentages, so they become 1 and 0.5.
            Assert.Equal(new[] { 1f, 0.5f }, (float[])rip[RipDictKey.image_scale]);
            Assert.Equal(2, rip["PageAssemblyMode"]);

            var cmm = (IDictionary)TicketJDF.GetCMMDict(jdf)[RipDictKey.CMMInfo];
            // With `CMYKProfile='Input Profile'`, CMYK device-link calibration is off. With
            // `RGBProVal='None'`, RGB device-link calibration is on and no RGB source profile is
            // written.
            Assert.Equal(false, cmm["CmykDeviceLinkCalibration"]);
            Assert.Equal(true, cmm["RgbDeviceLinkCalibration"]);
            Assert.Equal("/icc/coated.icc", cmm["CmykSourceProfile"]);
            Assert.False(cmm.Contains("RgbSourceProfile"));
            // `MainColorShow='Relative'` is expected to become intent 2.
            Assert.Equal(2, cmm["MainIntent"]);

            var dot = TicketJDF.GetDotParam(jdf);
            // `MirrorAround='None'` gives no mirror, `Polarity='Negative'` is expected to leave
            // `Negate` false, and `Rotate='90'` passes through unchanged.
            Assert.False(dot.Mirror);
            Assert.False(dot.Negate);
            Assert.Equal(90, dot.Rotate);
            Assert.True(dot.NoBlank);
        }
    }
}
