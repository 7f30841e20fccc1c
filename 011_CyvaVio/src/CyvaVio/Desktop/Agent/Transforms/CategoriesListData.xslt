<?xml version="1.0" encoding="utf-8"?>
<!-- The service's list of calendar categories (Categories/Category) to a CategoriesListData. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:template match="/">
    <CategoriesListData>
      <CategoriesDataList>
        <xsl:for-each select="/*/Category">
          <CategoriesData>
            <Id><xsl:value-of select="Id"/></Id>
            <Name><xsl:value-of select="Name"/></Name>
            <Color><xsl:value-of select="Color"/></Color>
            <Scope><xsl:value-of select="Scope"/></Scope>
          </CategoriesData>
        </xsl:for-each>
      </CategoriesDataList>
    </CategoriesListData>
  </xsl:template>
</xsl:stylesheet>
