namespace ContentManager.DataModel {

	[System.Serializable]
	public enum DeploymentBehavior {
		None,
		CopySource,
		UseCurrentLocation,
		DownloadSource,
	}
}
