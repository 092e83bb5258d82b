cd "$(dirname "$0")" && wixl -o ../www/SampleControls.msi Sample.wxs && wixl -D Product=Legacy -o ../www/SampleLegacyControls.msi Sample.wxs
