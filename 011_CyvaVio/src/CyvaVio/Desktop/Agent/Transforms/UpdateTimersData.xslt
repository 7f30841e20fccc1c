<?xml version="1.0" encoding="utf-8"?>
<!-- The service's answer to a timers update (Results/Result, one per timer) to an
     UpdateTimersData. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:template match="/">
    <UpdateTimersData>
      <UpdateTimersDataList>
        <xsl:for-each select="/*/Result">
          <UpdateTimersResult>
            <HttpCode><xsl:value-of select="HttpCode"/></HttpCode>
            <StatusCode><xsl:value-of select="StatusCode"/></StatusCode>
            <xsl:if test="Message">
              <Message><xsl:value-of select="Message"/></Message>
            </xsl:if>
            <TimerId><xsl:value-of select="TimerId"/></TimerId>
          </UpdateTimersResult>
        </xsl:for-each>
      </UpdateTimersDataList>
    </UpdateTimersData>
  </xsl:template>
</xsl:stylesheet>
