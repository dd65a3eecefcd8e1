window.calraraSample = "bundle";
