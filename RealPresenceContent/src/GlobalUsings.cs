global using GsHdxDevice = RealPresenceContent.Model.GsHdxDevice;
