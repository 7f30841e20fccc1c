<?xml version="1.0" encoding="utf-8"?>
<!-- A CardDAV sync-collection report (multistatus) to a ContactList: the vCard text of each
     response's address-data. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:template match="/">
    <ContactList>
      <VCFDatas>
        <xsl:for-each select="//*[local-name() = 'response']/*[local-name() = 'propstat']/*[local-name() = 'prop']/*[local-name() = 'address-data']">
          <VCFData>
            <Data><xsl:value-of select="."/></Data>
          </VCFData>
        </xsl:for-each>
      </VCFDatas>
    </ContactList>
  </xsl:template>
</xsl:stylesheet>
