<?xml version="1.0" encoding="utf-8"?>
<!-- The service's list of supported file types (FileTypes/FileType) to a FileTypesListData. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:template match="/">
    <FileTypesListData>
      <FileTypesDataList>
        <xsl:for-each select="/*/FileType">
          <FileTypesData>
            <FileExtension><xsl:value-of select="Extension"/></FileExtension>
          </FileTypesData>
        </xsl:for-each>
      </FileTypesDataList>
    </FileTypesListData>
  </xsl:template>
</xsl:stylesheet>
