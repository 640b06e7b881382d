namespace Prinotix.Forms.ShellControls{ public enum TreeViewType{ Models=2, Materials=4, Textures= 8, HDRI= 16, IES= 32, Explorer = 64, Unknown = 128 } }
