namespace TennisPadel {
    using global::System;
    
    
    public partial class AppShell : global::Microsoft.Maui.Controls.Shell {
        
        public AppShell() {
            this.InitializeComponent();
        }
    }
}
