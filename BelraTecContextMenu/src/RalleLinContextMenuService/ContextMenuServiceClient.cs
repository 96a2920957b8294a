namespace BelraTec.ContextMenu.RalleLinContextMenuService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ContextMenuServiceClient : System.ServiceModel.ClientBase<BelraTec.ContextMenu.RalleLinContextMenuService.IContextMenuService>
              ,BelraTec.ContextMenu.RalleLinContextMenuService.IContextMenuService{
        
        public ContextMenuServiceClient() {
        }
        
        public ContextMenuServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ContextMenuServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ContextMenuServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ContextMenuServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public BelraTec.ContextMenu.RalleLinContextMenuService.RootMenuItem GetSyncRootMenuItem(System.Collections.Generic.List<string> paths) {
            return base.Channel.GetSyncRootMenuItem(paths);
        }
        
        public void PerformSyncMenuItem(System.Collections.Generic.List<string> paths, string actionId) {
            base.Channel.PerformSyncMenuItem(paths, actionId);
        }
    }
}
