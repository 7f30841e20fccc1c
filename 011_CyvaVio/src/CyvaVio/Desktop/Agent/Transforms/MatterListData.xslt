<?xml version="1.0" encoding="utf-8"?>
<!-- The service's list of matters (Matters/Matter) to a MatterListData. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:template match="/">
    <MatterListData>
      <MatterDataList>
        <xsl:for-each select="/*/Matter">
          <MatterData>
            <MatterName><xsl:value-of select="MatterName"/></MatterName>
            <MatterId><xsl:value-of select="MatterId"/></MatterId>
            <ClientName><xsl:value-of select="ClientName"/></ClientName>
            <ClientId><xsl:value-of select="ClientId"/></ClientId>
            <ClientType><xsl:value-of select="ClientType"/></ClientType>
            <MatterUrl><xsl:value-of select="MatterUrl"/></MatterUrl>
            <MatterStatus><xsl:value-of select="MatterStatus"/></MatterStatus>
          </MatterData>
        </xsl:for-each>
      </MatterDataList>
    </MatterListData>
  </xsl:template>
</xsl:stylesheet>
