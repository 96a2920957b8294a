namespace IconOverlayClient.RalleLinIconOverlayService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class IconOverlayServiceClient : System.ServiceModel.ClientBase<IconOverlayClient.RalleLinIconOverlayService.IIconOverlayService>
              ,IconOverlayClient.RalleLinIconOverlayService.IIconOverlayService{
        
        public IconOverlayServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public IconOverlayClient.RalleLinIconOverlayService.IconOverlayInfo GetSyncIconOverlayInfo(string path) {
            return base.Channel.GetSyncIconOverlayInfo(path);
        }
    }
}
