namespace IconOverlayClient.RalleLinIconOverlayService {
    
    /// <summary>
    /// An enumeration of the icons the overlay service can specify as an
    /// overlay for the requested path
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="SyncIconOverlayIcon", Namespace="http://schemas.datacontract.org/2004/07/SyncIconOverlayService")]
    public enum SyncIconOverlayIcon : int {
        
        /// <summary>
        /// Numeric values are part of the data contract shared with the service and must stay in
        /// step with it.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        NotSynced = 1,
        
        /// <summary>
        /// Each value matches one handler: NotSynced shows Syncing.ico, Synced shows Synced.ico.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Synced = 2,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Problem = 3,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Locked = 4,

        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        LockedByOther = 5,
    }
}

namespace IconOverlayClient.RalleLinIconOverlayService {
    
    
    /// <summary>
    /// IconOverlayService exposes an interface that returns icon overlay information
    /// for a requested path.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(ConfigurationName="RalleLinIconOverlayService.IIconOverlayService")]
    public interface IIconOverlayService {
        
        /// <summary>
        /// GetSyncIconOverlayInfo returns the overlay info structure for the requested path.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIconOverlayService/GetSyncIconOverlayInfo", ReplyAction="http://tempuri.org/IIconOverlayService/GetSyncIconOverlayInfoResponse")]
        IconOverlayClient.RalleLinIconOverlayService.IconOverlayInfo GetSyncIconOverlayInfo(string path);
    }
}

namespace IconOverlayClient.RalleLinIconOverlayService {
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// IconOverlayInfo carries the overlay that the service chose for the requested path.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="IconOverlayInfo", Namespace="http://schemas.datacontract.org/2004/07/SyncIconOverlayService")]
    [System.SerializableAttribute()]
    public class IconOverlayInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private IconOverlayClient.RalleLinIconOverlayService.SyncIconOverlayIcon IconToShowField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public IconOverlayClient.RalleLinIconOverlayService.SyncIconOverlayIcon IconToShow {
            get {
                return this.IconToShowField;
            }
            set {
                if ((this.IconToShowField.Equals(value) != true)) {
                    this.IconToShowField = value;
                    this.RaisePropertyChanged("IconToShow");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
