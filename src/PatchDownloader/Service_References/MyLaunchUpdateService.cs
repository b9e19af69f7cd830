namespace PatchDownloader.Services {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateInfo", Namespace="http://schemas.datacontract.org/2004/07/QuadaRo.Service")]
    [System.SerializableAttribute()]
    public partial class UpdateInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime AvailableDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string BaseBuildField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DeploymentNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int DeploymentTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DescriptionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DescriptionURLField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string GUIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsAvailableField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsBadField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsCriticalField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsPatchField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SequenceNoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int SizeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string URLField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int UpdateNumField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string VersionField;
        
        private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
        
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
        public System.DateTime AvailableDate {
            get {
                return this.AvailableDateField;
            }
            set {
                if ((this.AvailableDateField.Equals(value) != true)) {
                    this.AvailableDateField = value;
                    this.RaisePropertyChanged("AvailableDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BaseBuild {
            get {
                return this.BaseBuildField;
            }
            set {
                if ((object.ReferenceEquals(this.BaseBuildField, value) != true)) {
                    this.BaseBuildField = value;
                    this.RaisePropertyChanged("BaseBuild");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeploymentName {
            get {
                return this.DeploymentNameField;
            }
            set {
                if ((object.ReferenceEquals(this.DeploymentNameField, value) != true)) {
                    this.DeploymentNameField = value;
                    this.RaisePropertyChanged("DeploymentName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DeploymentType {
            get {
                return this.DeploymentTypeField;
            }
            set {
                if ((this.DeploymentTypeField.Equals(value) != true)) {
                    this.DeploymentTypeField = value;
                    this.RaisePropertyChanged("DeploymentType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                if ((object.ReferenceEquals(this.DescriptionField, value) != true)) {
                    this.DescriptionField = value;
                    this.RaisePropertyChanged("Description");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DescriptionURL {
            get {
                return this.DescriptionURLField;
            }
            set {
                if ((object.ReferenceEquals(this.DescriptionURLField, value) != true)) {
                    this.DescriptionURLField = value;
                    this.RaisePropertyChanged("DescriptionURL");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string GUID {
            get {
                return this.GUIDField;
            }
            set {
                if ((object.ReferenceEquals(this.GUIDField, value) != true)) {
                    this.GUIDField = value;
                    this.RaisePropertyChanged("GUID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsAvailable {
            get {
                return this.IsAvailableField;
            }
            set {
                if ((this.IsAvailableField.Equals(value) != true)) {
                    this.IsAvailableField = value;
                    this.RaisePropertyChanged("IsAvailable");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsBad {
            get {
                return this.IsBadField;
            }
            set {
                if ((this.IsBadField.Equals(value) != true)) {
                    this.IsBadField = value;
                    this.RaisePropertyChanged("IsBad");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsCritical {
            get {
                return this.IsCriticalField;
            }
            set {
                if ((this.IsCriticalField.Equals(value) != true)) {
                    this.IsCriticalField = value;
                    this.RaisePropertyChanged("IsCritical");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsPatch {
            get {
                return this.IsPatchField;
            }
            set {
                if ((this.IsPatchField.Equals(value) != true)) {
                    this.IsPatchField = value;
                    this.RaisePropertyChanged("IsPatch");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SequenceNo {
            get {
                return this.SequenceNoField;
            }
            set {
                if ((object.ReferenceEquals(this.SequenceNoField, value) != true)) {
                    this.SequenceNoField = value;
                    this.RaisePropertyChanged("SequenceNo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Size {
            get {
                return this.SizeField;
            }
            set {
                if ((this.SizeField.Equals(value) != true)) {
                    this.SizeField = value;
                    this.RaisePropertyChanged("Size");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string URL {
            get {
                return this.URLField;
            }
            set {
                if ((object.ReferenceEquals(this.URLField, value) != true)) {
                    this.URLField = value;
                    this.RaisePropertyChanged("URL");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int UpdateNum {
            get {
                return this.UpdateNumField;
            }
            set {
                if ((this.UpdateNumField.Equals(value) != true)) {
                    this.UpdateNumField = value;
                    this.RaisePropertyChanged("UpdateNum");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Version {
            get {
                return this.VersionField;
            }
            set {
                if ((object.ReferenceEquals(this.VersionField, value) != true)) {
                    this.VersionField = value;
                    this.RaisePropertyChanged("Version");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler handler = this.propertyChanged;
                System.ComponentModel.PropertyChangedEventHandler prevHandler;
                do {
                    prevHandler = handler;
                    System.ComponentModel.PropertyChangedEventHandler newHandler = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler handler = this.propertyChanged;
                System.ComponentModel.PropertyChangedEventHandler prevHandler;
                do {
                    prevHandler = handler;
                    System.ComponentModel.PropertyChangedEventHandler newHandler = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(prevHandler, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, newHandler, prevHandler);
                }
                while ((handler != prevHandler));
            }
        }
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PatchDownloader.Services.IUpdateService")]
    public interface IUpdateService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUpdateService/GetLatest", ReplyAction="http://tempuri.org/IUpdateService/GetLatestResponse")]
        System.Collections.Generic.List<PatchDownloader.Services.UpdateInfo> GetLatest(int count, int deploymentType, string deploymentName, string baseBuild, string version);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class UpdateServiceClient : System.ServiceModel.ClientBase<PatchDownloader.Services.IUpdateService>, PatchDownloader.Services.IUpdateService {
        
        public UpdateServiceClient() {
        }
        
        public System.Collections.Generic.List<PatchDownloader.Services.UpdateInfo> GetLatest(int count, int deploymentType, string deploymentName, string baseBuild, string version) {
            return base.Channel.GetLatest(count, deploymentType, deploymentName, baseBuild, version);
        }
    }
}
